/*
 * Runs the RESET command. It resets the level only while it is running or disconnected.
 */
using Gaia.Engine;

namespace Terminal {
	public class Reset : CommandType {
		public Reset() : base("RESET", false) {
		}

		public override bool Execute(string param) {
			if(Level.Running || Level.Disconnected) {
				Level.Reset();
				return true;
			} else {
				Log.Error("reset failed");
				return false;
			}
		}
	}
}
