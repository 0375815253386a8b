/*
 * Runs the RESTART command. It restarts the game unconditionally.
 */
using Gaia.Engine;

namespace Terminal {
	public class Restart : CommandType {
		public Restart() : base("RESTART", false) {
		}

		public override bool Execute(string param) {
			Level.RestartGame();
			return true;
		}
	}
}
