/*
 * Holds the game palette as public static Color4 and Color4[] fields. It can save the palette to
 * JSON, load it back over the current values, and build a case-insensitive name lookup. All three
 * walk the fields by reflection, so adding a public static Color4 field automatically puts it in
 * the JSON and the lookup. BuildLookup must run after LoadJson for loaded colors to be seen by
 * Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using Gaia.Engine;

namespace Terminal {
	public static class Colors {
		public static void SaveJson(string fileName) {
			var json = new JsonObject();
			foreach(var fld in typeof(Colors).GetFields(BindingFlags.Public | BindingFlags.Static)) {
				if(fld.FieldType == typeof(Color4)) {
					// Saves only the first six characters of each color's string form. LoadJson
					// appends "ff", so alpha is dropped on save and restored as opaque on load.
					json.Set(fld.Name, fld.GetValue(null).ToString().Substring(0, 6));
				} else if(fld.FieldType == typeof(Color4[])) {
					var arr = new JsonArray();
					var val = (Color4[])fld.GetValue(null);
					for(int i = 0; i < val.Length; ++i) {
						arr.Add(val[i].ToString().Substring(0, 6));
					}
					json.Set(fld.Name, arr);
				}
			}
			Json.SaveToFile(json, fileName);
		}

		public static void LoadJson(string fileName) {
			// A missing file leaves every color at its current value.
			if(!File.Exists(fileName)) {
				return;
			}
			var json = Json.LoadObjectFile(fileName);

			foreach(var fld in typeof(Colors).GetFields(BindingFlags.Public | BindingFlags.Static)) {
				if(fld.FieldType == typeof(Color4)) {
					string c;
					// Keys absent from the JSON leave their field unchanged.
					if(json.TryGet<string>(fld.Name, out c)) {
						fld.SetValue(null, Color4.Parse(c + "ff"));
					}
				} else if(fld.FieldType == typeof(Color4[])) {
					JsonArray arr;
					if(json.TryGet<JsonArray>(fld.Name, out arr)) {
						// Arrays are overwritten in place, up to the shorter length. For example,
						// with the nine Walls entries and a five-item JSON array, only entries 0
						// to 4 are replaced.
						var val = (Color4[])fld.GetValue(null);
						for(int i = 0, n = Math.Min(val.Length, arr.Count); i < n; ++i) {
							val[i] = Color4.Parse((string)arr.Get(i) + "ff");
						}
					}
				}
			}
		}

		/// <summary>
		/// The dictionary is private, so the reflection passes skip it. It stores values rather
		/// than fields, so later LoadJson changes stay invisible until BuildLookup runs again.
		/// </summary>
		private static Dictionary<string, Color4> lookup = new Dictionary<string, Color4>(StringComparer.OrdinalIgnoreCase);

		public static void BuildLookup() {
			foreach(var fld in typeof(Colors).GetFields(BindingFlags.Public | BindingFlags.Static)) {
				if(fld.FieldType == typeof(Color4)) {
					lookup[fld.Name.ToLower()] = (Color4)fld.GetValue(null);
				} else if(fld.FieldType == typeof(Color4[])) {
					var arr = (Color4[])fld.GetValue(null);
					for(int i = 0; i < arr.Length; ++i) {
						// Array entries are keyed by name plus index, for example "walls0" through
						// "walls8".
						lookup[fld.Name.ToLower() + i] = arr[i];
					}
				}
			}
		}

		/// <summary>
		/// Picks the wall color by the current level's AreaIndex. Any index outside 0 to 8 throws.
		/// As a property, it is neither saved nor put in the lookup.
		/// </summary>
		public static Color4 Wall => Colors.Walls[Game.Level.AreaIndex];

		/// <summary>
		/// Blends the current wall color a quarter of the way toward white.
		/// </summary>
		public static Color4 Symbol => Color4.Lerp(Colors.Wall, Color4.White, 0.25f);

		public static Color4 Get(string name) {
			Color4 c;
			// Unknown names throw instead of returning a default color.
			if(!lookup.TryGetValue(name, out c)) {
				throw new Exception("Color not found with name: " + name);
			}
			return c;
		}

		public static Color4 Background = 0xff;

		public static Color4 Input = 0xffffffff;
		public static Color4 Command = 0x83769cff;
		public static Color4 Error = 0xffa300ff;
		public static Color4 Scan = 0xe756ff;
		public static Color4 Alert = 0xc3d5fdff;
		public static Color4 Loading = 0x558effff;

		public static Color4 Window = 0x3269acff;

		public static Color4 Sound = 0x29adffff;
		public static Color4 SoundQuiet = 0x0c1225ff;

		public static Color4 Target = 0x5231ff;

		public static Color4 QuestArrowDark = 0x140cff;
		public static Color4 QuestArrowLight = 0x5231ff;

		public static Color4 Stranger = 0x8751ff;
		public static Color4 StrangerCarried = 0x3b23ff;

		public static Color4 Specimen = 0x9c3febff;
		public static Color4 SpecimenVision = 0x351f47ff;
		public static Color4 SpecimenPath = 0x351f47ff;

		public static Color4 Hunter = 0xeb2e14ff;
		public static Color4 HunterVision = 0x751f1fff;
		public static Color4 HunterPath = 0x751f1fff;

		public static Color4 Crate = 0x453f39ff;

		public static Color4 Door = 0xc2c3c7ff;
		public static Color4 Vent = 0xc2c3c7ff;

		public static Color4 Guard = 0xab5236ff;
		public static Color4 GuardVision = 0x333308ff;

		public static Color4 Security = 0x1a699bff;
		public static Color4 SecurityVision = 0x102f56ff;

		public static Color4 Sleep = 0xa4e3e9ff;

		public static Color4 Camera = 0x6b4374ff;
		public static Color4 CameraVision = 0x341d3bff;

		public static Color4 Gun = 0xdec035ff;

		public static Color4 Camo = 0x9c3febff;
		public static Color4 CamoCharge = 0x542e73ff;

		public static Color4 Blood = 0x6c000dff;

		public static Color4[] Walls = {
			0x4a4a4aff,
			0x384666ff,
			0x403244ff,
			0x5f574fff,
			0x2e463cff,
			0x662a47ff,
			0x364d60ff,
			0x174c59ff,
			0x1e2c80ff,
		};

		public static Color4 Terminal = 0x83769cff;
		public static Color4 HackTerminal = 0xffa300ff;

		public static Color4 Elevator = 0xbb40c6ff;

		public static Color4 HackingDone = 0x7e2553ff;
		public static Color4 HackingLive = 0xffa300ff;

		public static Color4 ButtonOff = 0xd59656ff;
		public static Color4 ButtonOn = 0xedbc8cff;

		public static Color4 LaserOn1 = 0x8d2222ff;
		public static Color4 LaserOn2 = 0x511111ff;

		public static Color4 LaserOff1 = 0x253983ff;
		public static Color4 LaserOff2 = 0x121e4bff;

		public static Color4 Beam = 0xdec035ff;
	}
}
