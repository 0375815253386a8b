/*
 * Runs the OPEN command. It opens every enabled door with the given symbol. In single-door-open
 * mode it first closes the currently open door, so at most one stays open.
 */
using Gaia.Engine;

namespace Terminal {
	public class Open : CommandType {
		public Open() : base("OPEN", true) {
		}

		public override bool Execute(string param) {
			bool open = false;
			if(Level.SingleDoorOpen) {
				IOpenable opened = null;
				IOpenable toOpen = null;
				Level.FindAll<IOpenable>().ForEach(d => {
					if(d.Enabled) {
						// If several doors are open, the last one found is the one that gets
						// closed.
						if(d.Open) opened = d;
						if(d.Symbol == param) toOpen = d;
					}
				});

				// If closing the open door fails, nothing is opened and "not found" is logged.
				if(toOpen != null && (opened == null || opened.SetOpen(false, false))) {
					toOpen.SetOpen(true, true);
					open = true;
				}
			} else {
				Level.FindAll<IOpenable>(d => d.Enabled && d.Symbol == param).ForEach(d => {
					if(!d.SetOpen(true, true)) {
						Log.Error("cannot open " + param + " (blocked)");
					}
					// A blocked door still counts as found, so only the "blocked" error is logged.
					open = true;
				});
			}

			if(!open) {
				Log.Error("cannot open " + param + " (not found)");
				return false;
			}
			Actor.InvalidateVision();
			return true;
		}
	}
}
