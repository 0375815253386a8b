/*
 * Runs the OFF command. It switches off every enabled laser with the given symbol.
 */
using Gaia.Engine;

namespace Terminal {
	public class TurnOff : CommandType {
		public TurnOff() : base("OFF", true) {
		}

		public override bool Execute(string param) {
			bool off = false;
			Level.FindAll<Laser>(l => l.Enabled && l.Symbol == param).ForEach(l => {
				l.SetOn(false, true);
				off = true;
			});
			if(off) {
				// In single-laser-off mode, every other laser that is off is switched back on, so
				// only the named lasers stay off.
				if(Level.SingleLaserOff) {
					Level.FindAll<Laser>(l => l.Enabled && !l.On && l.Symbol != param).
						ForEach(l => l.SetOn(true, true));
				}
			} else {
				Log.Error("cannot turn off " + param + " (not found)");
				return false;
			}
			return true;
		}
	}
}
