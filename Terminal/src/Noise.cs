/*
 * Runs the NOISE command. It asks each enabled noise maker with the given symbol to make a noise.
 */
using Gaia.Engine;

namespace Terminal {
	public class Noise : CommandType {
		public Noise() : base("NOISE", true) {
		}

		public override bool Execute(string param) {
			bool used = false;
			Level.FindAll<INoiseMaker>(t => t.Enabled && t.Symbol == param).ForEach(t => {
				// The command fails unless at least one MakeNoise call returns true.
				if(t.MakeNoise()) used = true;
			});

			if(!used) {
				Log.Error("command failed (no receivers)");
				return false;
			}

			return true;
		}
	}
}
