/*
 * Runs the TURN command. It turns every enabled camera with the given symbol and logs an error
 * when there is none.
 */
using Gaia.Engine;

namespace Terminal {
	public class Turn : CommandType {
		public Turn() : base("TURN", true) {
		}

		public override bool Execute(string param) {
			bool turn = false;
			Level.FindAll<Camera>(c => c.Enabled && c.Symbol == param).ForEach(c => {
				c.Turn();
				turn = true;
			});
			if(!turn) {
				Log.Error("cannot turn " + param + " (not found)");
				return false;
			}
			return true;
		}
	}
}
