/*
 * Runs the CLOSE command. It closes enabled doors with the given symbol. In single-door-closed
 * mode it then reopens every other closed door, so only the named door stays shut.
 */
using Gaia.Engine;

namespace Terminal {
	public class Close : CommandType {
		public Close() : base("CLOSE", true) {
		}

		public override bool Execute(string param) {
			bool close = false;
			Level.FindAll<IOpenable>(d => d.Enabled).ForEach(d => {
				// A door counts only if SetOpen succeeds. If every matching door refuses, the
				// command reports "not found".
				if(d.Symbol == param && d.SetOpen(false, true)) close = true;
			});
			if(close) {
				if(Level.SingleDoorClosed) {
					Level.FindAll<IOpenable>(d => d.Enabled && !d.Open && d.Symbol != param).
						ForEach(d => d.SetOpen(true, false));
				}
			} else {
				Log.Error("cannot close " + param + " (not found)");
				return false;
			}
			Actor.InvalidateVision();
			return true;
		}
	}
}
