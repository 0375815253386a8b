/*
 * Runs the SCAN command. It starts a scan, unless one is already in progress, and reveals
 * everything when the level sets RevealOnScan.
 */
using Gaia.Engine;

namespace Terminal {
	public class Scan : CommandType {
		public Scan() : base("SCAN", false) {
		}

		public override bool Execute(string param) {
			if(Level.Scanning) {
				Log.Error("scan already in progress");
				return false;
			}

			Level.Scan();
			if(Level.RevealOnScan) {
				Level.RevealAll();
			}
			return true;
		}
	}
}
