using System;
using System.Collections.Generic;
using System.Linq;
using Gaia.Engine;

namespace Terminal {
	/// <summary>
	/// Base for map objects. Level, View and Log always point to the current Game instances, not
	/// ones captured at creation.
	/// </summary>
	public class Entity {
		public int ID { get; set; }

		public Level Level => Game.Level;
		public View View => Game.View;
		public Log Log => Game.Log;

		public Point2 Pos;

		/// <summary>
		/// Pos is a struct field, so X and Y write through to it; copying Pos gives an independent
		/// copy.
		/// </summary>
		public int X { get { return Pos.X; } set { Pos.X = value; } }
		public int Y { get { return Pos.Y; } set { Pos.Y = value; } }

		// Set to true if this entity should connect visually to nearby walls
		public bool ConnectsToWalls = false;

		// The higher the priority, the more towards the front of the stack we are sorted
		public int SortPriority = 0;

		// true = visible, false = hidden from view
		public bool Visible = true;

		// false = can always see over, true = casts a shadow (only culls cells that are blocked by walls)
		public bool BlocksVision = true;

		// false = sound passes through, true = sound is culled by blocks
		public bool BlocksSound = true;

		// The character to be written 
		public char Char;
		// It's color
		public Color4 Color;

		public Entity() { }

		public Entity(char chr, Color4 color) {
			Char = chr;
			Color = color;
		}

		public void SetPos(int x, int y) {
			Pos.X = x;
			Pos.Y = y;
		}

		public bool IsAt(int x, int y) {
			return X == x && Y == y;
		}

		/// <summary>
		/// By default an entity occupies only its own cell; overrides can cover wider shapes.
		/// </summary>
		public virtual bool IsSolid(int x, int y) {
			return Pos.X == x && Pos.Y == y;
		}

		public virtual void Added() { }
		public virtual void Removed() { }

		public virtual void LoadJson(JsonObject json) { }
		public virtual void LoadNodes(List<Point2> nodes) { }

		public virtual void Start() { }

		public virtual void Scan() { }

		public virtual void Update() { }

		public virtual void RenderToView() {
			// A '\0' Char means nothing is drawn.
			if(Char > '\0') View.Set(Pos.X, Pos.Y, Char, Color);
		}
	}
}
