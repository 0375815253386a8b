/*
 * Runs the RESCAN command. It clears the view and starts a new scan, unless a scan is already in
 * progress.
 */
using Gaia.Engine;

namespace Terminal {
	public class Rescan : CommandType {
		public Rescan() : base("RESCAN", false) {
		}

		public override bool Execute(string param) {
			if(Level.Scanning) {
				Log.Error("scan already in progress");
				return false;
			}

			View.Clear();
			Level.Scan();
			return true;
		}
	}
}
