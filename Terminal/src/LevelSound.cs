/*
 * Spreads a sound outward across the level grid as a flood, one ring of tiles per step, losing one
 * volume level per tile. Init resets the shared collections and seeds the origin. Update advances
 * the front on a fixed timer, and Spawn adds neighbours that sound can pass through. Notify
 * reports the tiles reached, Render tints the live front, and Playing stays true until the front
 * is empty.
 */
using System.Collections.Generic;
using Gaia.Engine;

namespace Terminal
{
    public class LevelSound
    {
        public event NotifySound Notify;

        /// <summary>
        /// The fixed step is one fifteenth of a second. Update advances at most one ring per call
        /// and keeps the leftover time in timer.
        /// </summary>
        private const float delay = 0.06666667f;
        private float timer;
        private HashSet<Point2> visited = new HashSet<Point2>();
        private List<Point2> points = new List<Point2>();
        private List<int> volumes = new List<int>();

        public Entity Source { get; private set; }
        public Point2 Origin { get; private set; }
        public int InitialVolume { get; private set; }
        public bool Playing { get { return points.Count > 0; } }
        public bool Heard;

        public LevelSound()
        {
        }

        public void Init(Entity src, Point2 orig, int vol)
        {
            // All three collections are cleared so that one instance can be reused for a new sound
            // without old tiles blocking or joining the front.
            visited.Clear();
            points.Clear();
            volumes.Clear();
            Source = src;
            Origin = orig;
            InitialVolume = vol;
            visited.Add(orig);
            points.Add(orig);
            volumes.Add(vol);
            Notify?.Invoke(this, orig, vol);
        }

        private void Spawn(Point2 pos, int vol)
        {
            if (visited.Contains(pos) == false)
            {
                // A blocked tile is still reported through Notify, but it is neither marked
                // visited nor added to the front.
                if (Game.Level.CanSoundPenetrate(pos))
                {
                    visited.Add(pos);
                    points.Add(pos);
                    volumes.Add(vol);
                }
                Notify?.Invoke(this, pos, vol);
            }
        }

        public void Update()
        {
            timer += Time.Delta;
            if (timer >= delay)
            {
                timer -= delay;
                // Only the current front is handled here. Tiles that Spawn appends during the loop
                // lie past count and wait for the next step, and RemoveRange then drops the
                // processed front. For example, volume 3 gives the origin, then up to four tiles
                // at 2, then tiles at 1 that report but spread no further.
                int count = points.Count;
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        Notify?.Invoke(this, points[i], volumes[i]);
                        if (volumes[i] > 1)
                        {
                            // Don't back propagate the sound
                            Spawn(points[i] + Point2.Right, volumes[i] - 1);
                            Spawn(points[i] + Point2.Left, volumes[i] - 1);
                            Spawn(points[i] + Point2.Down, volumes[i] - 1);
                            Spawn(points[i] + Point2.Up, volumes[i] - 1);
                        }
                    }
                    points.RemoveRange(0, count);
                    volumes.RemoveRange(0, count);
                }
            }
        }

        public void Render()
        {
            var view = Game.View;
            var tiles = view.Tiles;
            float vol = InitialVolume;
            for (int i = 0; i < points.Count; i++)
            {
                var point = points[i];
                // Each tile's colour is blended by its volume over InitialVolume. With an initial
                // volume of 4, a tile at volume 1 sits a quarter of the way from SoundQuiet to
                // Sound.
                var color = Color4.Lerp(Colors.SoundQuiet, Colors.Sound, volumes[i] / vol);
                view.Set(point.X, point.Y, Chars.Sound, color);
            }
        }
    }
}
