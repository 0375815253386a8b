/*
 * Runs the CAMO command. It asks the level's specimen to camouflage and logs a recharge error when
 * that call fails.
 */
using Gaia.Engine;

namespace Terminal {
	public class Camo : CommandType {
		public Camo() : base("CAMO", false) {
		}

		public override bool Execute(string param) {
			// Fails without any log entry when the level has no specimen.
			if(Level.Specimen == null) return false;

			if(Level.Specimen.Camo()) {
				return true;
			}
			Log.Error("command failed (waiting for recharge)");
			return false;
		}
	}
}
