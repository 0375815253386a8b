/*
 * Runs the ON command. It switches on every enabled laser with the given symbol and logs an error
 * when none match.
 */
using Gaia.Engine;

namespace Terminal {
	public class TurnOn : CommandType {
		public TurnOn() : base("ON", true) {
		}

		public override bool Execute(string param) {
			bool on = false;
			Level.FindAll<Laser>(l => l.Enabled && l.Symbol == param).ForEach(l => {
				l.SetOn(true, true);
				on = true;
			});
			if(!on) {
				Log.Error("cannot turn on " + param + " (not found)");
				return false;
			}
			return true;
		}
	}
}
