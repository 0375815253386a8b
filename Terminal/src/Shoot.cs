/*
 * Runs the SHOOT command. It looks up a symbolled entity by symbol and fires it only if it is a
 * gun that can shoot, logging a distinct error at each failed step.
 */
using Gaia.Engine;

namespace Terminal {
	public class Shoot : CommandType {
		public Shoot() : base("SHOOT", true) {
		}

		public override bool Execute(string param) {
			var s = Level.Find<Symbolled>(t => t.Symbol == param);
			if(s == null) {
				Log.Error("command failed (no receivers)");
				return false;
			}

			var gun = s as Gun;
			if(gun == null) {
				Log.Error("command failed (cannot shoot)");
				return false;
			}

			if(!gun.CanShoot) {
				Log.Error("cannot shoot while reloading");
				return false;
			}

			gun.Shoot();
			return true;
		}
	}
}
