/*
 * Runs the SKIP command. It skips the current level, except on Pod1, where it fails without
 * logging.
 */
using Gaia.Engine;

namespace Terminal {
	public class Skip : CommandType {
		public Skip() : base("SKIP", false) {
		}

		public override bool Execute(string param) {
			if(Level is Pod1) return false;
			Level.SkipLevel();
			return true;
		}
	}
}
