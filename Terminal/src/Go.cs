/*
 * Runs the GO command. It tells the level's enabled player to go.
 */
using Gaia.Engine;

namespace Terminal {
	public class Go : CommandType {
		public Go() : base("GO", false) {
		}

		public override bool Execute(string param) {
			var p = Level.Find<Player>();
			if(p == null || !p.Enabled) {
				// Without an enabled player, the command still counts as successful on an
				// Eng1Destroy level.
				return Level is Eng1Destroy;
			}
			p.Go();
			return true;
		}
	}
}
