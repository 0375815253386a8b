/*
 * Runs the STOP command. It stops the level's player and fails silently when there is no enabled
 * player.
 */
using Gaia.Engine;

namespace Terminal {
	public class Stop : CommandType {
		public Stop() : base("STOP", false) {
		}

		public override bool Execute(string param) {
			var p = Level.Find<Player>();
			if(p == null || !p.Enabled) {
				return false;
			}
			p.Stop();
			return true;
		}
	}
}
