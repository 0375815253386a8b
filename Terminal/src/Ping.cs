/*
 * Runs the PING command. "FAX" pings the first enabled elevator. Any other parameter pings every
 * enabled terminal with that symbol.
 */
using Gaia.Engine;

namespace Terminal {
	public class Ping : CommandType {
		public Ping() : base("PING", true) {
		}

		public override bool Execute(string param) {
			bool pinged = false;
			if(param == "FAX") {
				var fax = Level.Find<Elevator>(e => e.Enabled);
				if(fax != null) {
					fax.Ping();
					pinged = true;
				}
			} else {
				Level.FindAll<Terminal>(t => t.Enabled && t.Symbol == param).ForEach(t => {
					t.Ping();
					pinged = true;
				});
			}

			// Logs an error when nothing was pinged.
			if(!pinged) {
				Log.Error("command failed (no receivers)");
			}

			return pinged;
		}
	}
}
