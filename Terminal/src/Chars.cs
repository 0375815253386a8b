/*
 * Defines every glyph the game draws, such as walls, actors, doors, lasers, arrows, loading bars
 * and log prefixes, as static readonly fields. The static constructor assigns all of them and then
 * uses reflection to gather each public char and string into All. Arrow maps a unit direction to
 * its arrow glyph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gaia.Engine;

namespace Terminal {
	public static class Chars {
		public static readonly string Walls;

		/// <summary>
		/// Wall and Crate use the same glyph.
		/// </summary>
		public static readonly char Wall;
		public static readonly char WallRL;
		public static readonly char WallDU;
		public static readonly char WallRD;
		public static readonly char WallRU;
		public static readonly char WallLD;
		public static readonly char WallLU;
		public static readonly char WallURL;
		public static readonly char WallDRL;
		public static readonly char WallRDU;
		public static readonly char WallLDU;
		public static readonly char WallRLDU;
		public static readonly char Crate;
		public static readonly char EngCorner;

		public static readonly char WindowX;
		public static readonly char WindowY;

		public static readonly char Stranger;

		public static readonly char Specimen;
		public static readonly char SpecimenPath;
		public static readonly char Guard;
		public static readonly char Security;
		public static readonly char Hunter;

		/// <summary>
		/// Holds several glyphs in one string, unlike the single-char fields.
		/// </summary>
		public static readonly string SpecimenAnim;

		public static readonly string Blood;
		public static readonly string Junk;

		public static readonly char EmoteQuestion;
		public static readonly char EmoteExclaim;
		public static readonly char EmoteHeart;
		public static readonly char EmoteSleep;

		public static readonly char Terminal;
		public static readonly char TerminalDestroyed;
		public static readonly char ElevatorCenter;
		public static readonly char ElevatorSide;

		public static readonly char DoorX;
		public static readonly char DoorY;
		public static readonly char VentX;
		public static readonly char VentY;

		public static readonly char LaserOn;
		public static readonly char LaserOff;
		public static readonly char LaserX;
		public static readonly char LaserY;
		public static readonly char LaserXY;

		public static readonly char BeamD;
		public static readonly char BeamU;
		public static readonly char Beam;

		public static readonly char Camera;

		/// <summary>
		/// Arrows and ArrowDirs are index-aligned, so the eight characters must stay in the same
		/// clockwise order as the eight directions.
		/// </summary>
		public static readonly string Arrows;
		private static readonly Point2[] ArrowDirs;

		public static readonly char Sound;

		public static readonly char Vision;
		public static readonly char Vision2;
		public static readonly char Target;
		public static readonly char Quest;

		public static readonly char AlertPrefix;
		public static readonly char MessagePrefix;
		public static readonly char ErrorPrefix;
		public static readonly char CommandPrefix;

		public static readonly char LoadingLeft;
		public static readonly char LoadingRight;

		public static readonly string LoadingPrefix;
		public static readonly string LoadingBar;
		public static readonly string CamoBar;

		public static readonly char ButtonOff;
		public static readonly char ButtonOn;

		public static readonly string WideDoor0, WideDoor1, WideDoor2, WideDoor3;
		/// <summary>
		/// The four frames are ordered from fully closed to fully open.
		/// </summary>
		public static readonly string[] WideDoor;

		public static readonly string TallDoor0, TallDoor1, TallDoor2, TallDoor3;
		public static readonly string[] TallDoor;

		public static readonly string EngArrows;
		public static readonly string EngDiamonds;

		/// <summary>
		/// Holds each glyph only once, in HashSet enumeration order, which is not a defined order.
		/// </summary>
		public static string All { get; private set; }

		/// <summary>
		/// Finds dir by equality in ArrowDirs and returns the arrow at the same index. For example,
		/// (1,1) gives '↘', while (2,0) or (0,0) gives '\0'.
		/// </summary>
		public static char Arrow(Point2 dir) {
			int idx = Array.IndexOf(ArrowDirs, dir);
			if(idx < 0) return '\0';
			return Arrows[idx];
		}

		/// <summary>
		/// All field assignments must come before the reflection pass, because that pass reads the
		/// values already assigned.
		/// </summary>
		static Chars() {
			// Nothing reads Walls directly; like every glyph field it only adds its characters to
			// All.
			Walls = "─│┌┐└┘├┤┬┴┼☐";

			Wall = '⎕';
			WallRL = '─';
			WallDU = '│';
			WallRD = '┌';
			WallRU = '└';
			WallLD = '┐';
			WallLU = '┘';
			WallURL = '┴';
			WallDRL = '┬';
			WallRDU = '├';
			WallLDU = '┤';
			WallRLDU = '┼';
			Crate = '⎕';

			EngCorner = '╋';

			WindowX = '-';
			WindowY = '|';

			Stranger = '@';

			Specimen = 'x';
			// SpecimenPath and Target share '×'.
			SpecimenPath = '×';
			Guard = 'G';
			Security = 'S';
			Hunter = 'H';

			SpecimenAnim = "Xx×✖✗✘";

			Blood = "∞~\",.'`";
			Junk = "▫‣◦.`',*";

			EmoteQuestion = '?';
			EmoteExclaim = '!';
			EmoteHeart = '♥';
			EmoteSleep = 'z';

			Terminal = '⬓';
			TerminalDestroyed = '⊠';
			ElevatorCenter = '▢';
			ElevatorSide = '✱';

			DoorX = '═';
			DoorY = '║';
			VentX = '┅';
			VentY = '┇';

			LaserOn = '▪';
			LaserOff = '○';
			LaserX = '─';
			LaserY = '│';
			LaserXY = '┼';

			BeamD = '▽';
			BeamU = '△';
			Beam = '║';

			Camera = '◘';

			Arrows = "→↘↓↙←↖↑↗";
			ArrowDirs = new[] {
				new Point2(1, 0),
				new Point2(1, 1),
				new Point2(0, 1),
				new Point2(-1, 1),
				new Point2(-1, 0),
				new Point2(-1, -1),
				new Point2(0, -1),
				new Point2(1, -1),
			};

			Sound = '♪';

			Vision = '░';
			Vision2 = '▒';
			Target = '×';
			Quest = '•';

			AlertPrefix = '–';
			MessagePrefix = '>';
			ErrorPrefix = '!';
			// MessagePrefix and CommandPrefix share '>'.
			CommandPrefix = '>';

			LoadingLeft = '▕';
			LoadingRight = '▏';

			LoadingPrefix = "▄▌▀▐";
			// Runs from a thin line through increasingly dense shades to a full block. CamoBar is
			// the same sequence without the leading line.
			LoadingBar = "─░░▒▒▓▓█";
			CamoBar = "░░▒▒▓▓█";

			ButtonOff = '◇';
			ButtonOn = '◆';

			WideDoor0 = "◯━━━◯";
			WideDoor1 = "◯━ ━◯";
			WideDoor2 = "◯╸ ╺◯";
			WideDoor3 = "◉   ◉";
			// The wide-door frames are also exposed as separate string fields, because the
			// reflection gather below skips string[] fields.
			WideDoor = new[] { WideDoor0, WideDoor1, WideDoor2, WideDoor3 };

			TallDoor0 = "◯┃┃┃◯";
			TallDoor1 = "◯┃ ┃◯";
			TallDoor2 = "◯╹ ╻◯";
			TallDoor3 = "◉   ◉";
			TallDoor = new[] { TallDoor0, TallDoor1, TallDoor2, TallDoor3 };

			EngArrows = "▶▼◀▲";
			EngDiamonds = "◇◆◈";

			// Gather all chars
			string c = CharSet.LatinSupplement;
			// Only public static fields are read. The private ArrowDirs, the string[] door arrays
			// and the All property are not included.
			foreach(var fld in typeof(Chars).GetFields(BindingFlags.Public | BindingFlags.Static)) {
				if(fld.FieldType == typeof(char)) {
					c += ((char)fld.GetValue(null)).ToString();
				} else if(fld.FieldType == typeof(string)) {
					c += (string)fld.GetValue(null);
				}
			}
			// The HashSet removes duplicates, such as '─', which appears in Walls, WallRL and
			// LaserX.
			All = String.Join(String.Empty, new HashSet<char>(c));
		}
	}
}
