/*
 * Runs the GOTO command. It moves to the next level, to a level index or to a level name.
 */
using Gaia.Engine;

namespace Terminal {
	public class Goto : CommandType {
		public Goto() : base("GOTO", true) {
		}

		public override bool Execute(string param) {
			bool success;
			// "NEXT" is checked before the numeric parse. Any non-number is tried as a level name.
			if(param == "NEXT") {
				success = Game.NextLevel();
			} else if(int.TryParse(param, out var index)) {
				success = Game.RunLevel(index, 0);
			} else {
				success = Game.RunLevel(param, 0);
			}

			if(success) {
				// Log timeouts run only after a successful level change.
				Game.Log.TimeoutAll(0.1f);
			}
			return success;
		}
	}
}
