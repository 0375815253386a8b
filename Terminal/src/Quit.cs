/*
 * Runs the QUIT command. It quits the application unconditionally.
 */
using Gaia.Engine;

namespace Terminal {
	public class Quit : CommandType {
		public Quit() : base("QUIT", false) {
		}

		public override bool Execute(string param) {
			App.Quit();
			return true;
		}
	}
}
