/*
 * Runs the DEF command. It splits the parameter at the first space into a macro name and its text,
 * and registers them through Input.Define. An existing name is refused.
 */
using System;
using Gaia.Engine;

namespace Terminal {
	public class Define : CommandType {
		public Define() : base("DEF", true) {
		}

		public override bool Execute(string param) {
			int idx = param.IndexOf(' ');
			if(idx < 0) {
				Log.Error("invalid macro definition");
				return false;
			}
			string cmd = param.Substring(0, idx);
			// The text keeps its internal spaces.
			string text = param.Substring(idx + 1);
			if(!Input.Define(cmd, text)) {
				Log.Error("macro \"" + cmd + "\" already exists");
				return false;
			}
			Log.Command("macro defined: " + cmd + " => " + text);
			return true;
		}
	}
}
