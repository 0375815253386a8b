/*
 * Runs the DISCONNECT command. It disconnects only while the level is running and otherwise logs
 * an error.
 */
using Gaia.Engine;

namespace Terminal {
	public class Disconnect : CommandType {
		public Disconnect() : base("DISCONNECT", false) {
		}

		public override bool Execute(string param) {
			if(Level.Running) {
				Level.Disconnect();
				return true;
			} else {
				Log.Error("not connected");
				return false;
			}
		}
	}
}
