/*
 * Runs the ALIAS command. It splits the parameter at the first space into a command and an alias
 * name, registers the pair through Input.AddAlias and logs the result.
 */
using System;
using Gaia.Engine;

namespace Terminal {
	public class Alias : CommandType {
		public Alias() : base("ALIAS", true) {
		}

		public override bool Execute(string param) {
			int idx = param.IndexOf(' ');
			if(idx < 0) {
				Log.Error("invalid usage of ALIAS [CMD] [ALIAS]");
				return false;
			}
			string cmd = param.Substring(0, idx);
			// Everything after the first space, spaces included, becomes the alias. For example,
			// "GO G" maps the alias "G" to the command "GO".
			string alias = param.Substring(idx + 1);
			if(!Input.AddAlias(cmd, alias)) {
				Log.Error("aliasing failed: \"" + alias + "\" already exists");
				return false;
			}
			Log.Command("alias defined: " + alias + " => " + cmd);
			return true;
		}
	}
}
