using System;
using System.Collections;
using System.Collections.Generic;

using Gaia.Engine;

namespace Terminal
{
    /// <summary>
    /// Implements a wall-mounted terminal that the player can ping, make noise with, or hack.
    /// MakeNoise spawns a sound at the terminal and starts disabledTimer. While that timer runs,
    /// Ping and MakeNoise do nothing and the glyph is drawn in wall color. Update counts the timer
    /// down and flickers once at the end. PlaySong keeps the timer at zero and makes noise once per
    /// unit of time. Hack is a coroutine that shows a HACKING caption with digits filling in over
    /// HackTime, then clears RequiresHacking.
    /// </summary>
    public class Terminal : Symbolled, INoiseMaker
    {
        private static readonly string hackText = "HACKING";
        private static readonly string successText = "SUCCESS";

        public bool RequiresHacking { get; private set; }
        public float HackTime { get; set; }
        /// <summary>
        /// This is true only once a terminal loaded with a positive hackTime has had
        /// RequiresHacking cleared, which Hack does at the end.
        /// </summary>
        public bool Hacked => HackTime > 0 && !RequiresHacking;

        public int Volume = DefaultVolume;
        public float NoiseDisableTime = DefaultNoiseDisable;

        public bool FlipHacking;
        public bool PlaySong;
        private float songTimer;

        private bool hacking;
        public bool Hacking => hacking;
        private string hackNumber;
        private int hackDigit;

        public const int DefaultVolume = 10;
        public const float DefaultNoiseDisable = 3f;

        private float disabledTimer;
        private LevelSound sound;

        public Terminal() : base(Chars.Terminal, Colors.Terminal)
        {
            ConnectsToWalls = true;
            BlocksSound = true;
            BlocksVision = true;
        }

        public static Terminal Find(string symbol)
        {
            Terminal term = Game.Level.Find<Terminal>(t => t.Symbol == symbol);
            if (term is null) throw new Exception("Terminal not found: " + symbol);
            return term;
        }

        public void Destroy()
        {
            Disable();
            Char = Chars.TerminalDestroyed;
            Color = Colors.Wall;
        }

        public override void Added()
        {
            base.Added();
        }

        public override void LoadJson(JsonObject json)
        {
            base.LoadJson(json);

            // A missing key parses as "0", and any value of zero or less falls back to
            // DefaultVolume (10). int.Parse throws on non-numeric text.
            Volume = int.Parse(json.Get<string>("volume", "0"));
            if (Volume <= 0) Volume = DefaultVolume;

            HackTime = float.Parse(json.Get<string>("hackTime", "0"));
            RequiresHacking = HackTime > 0;

            NoiseDisableTime = float.Parse(json.Get<string>("noiseDisableTime", "0"));
            if (NoiseDisableTime <= 0) NoiseDisableTime = DefaultNoiseDisable;

            if (RequiresHacking)
                Color = Colors.HackTerminal;

            // Horizontal terminals below row 12 draw the hacking text under themselves (Y+1)
            // instead of above (Y-2).
            if (Horiz && Y > 12)
                FlipHacking = true;
        }

        public void Ping()
        {
            // A ping while the noise cooldown runs is ignored silently, while MakeNoise reports it
            // by returning false.
            if (disabledTimer > 0) return;

            Level.Flicker(Pos);
            Level.Flicker(SymbolPos);
        }

        public bool MakeNoise()
        {
            if (disabledTimer > 0) return false;

            Level.Flicker(Pos);
            Level.Flicker(SymbolPos);

            // The sound is kept so Update can check whether it finished without being heard.
            sound = Level.SpawnSound(this, Pos, Volume);
            disabledTimer = NoiseDisableTime;

            return true;
        }

        public override void Update()
        {
            if (disabledTimer > 0)
            {
                disabledTimer -= Time.Delta;
                // When a long cooldown outlives a sound that ended unheard, the remainder is cut
                // to DefaultNoiseDisable. For example, with NoiseDisableTime 8, an unheard sound
                // ending at 6 remaining drops the timer to 3.
                if (disabledTimer > DefaultNoiseDisable && sound != null && !sound.Playing && !sound.Heard)
                    disabledTimer = DefaultNoiseDisable;
                if (disabledTimer <= 0)
                {
                    // The end-of-cooldown flicker marks the terminal as usable again, and the
                    // sound reference is dropped.
                    Flicker();
                    sound = null;
                }
            }

            if (PlaySong)
            {
                // Zeroing the timer every frame keeps MakeNoise from being blocked by its own
                // cooldown. songTimer += 1 then gives one noise per unit of time.
                disabledTimer = 0;
                songTimer -= Time.Delta;
                if (songTimer <= 0)
                {
                    songTimer += 1;
                    MakeNoise();
                }
            }
        }

        public override void RenderToView()
        {
            if (Char != '\0')
                View.Set(Pos, Char, Enabled && disabledTimer <= 0 ? Color : Colors.Wall);

            if (Enabled && Symbol != null)
                View.Set(SymbolPos, Symbol[0], Colors.Symbol);

            if (hacking)
            {
                int y = FlipHacking ? Y + 1 : Y - 2;
                // This centers the seven-character caption on X and clamps it inside the level.
                // For example, X = 2 gives 2 - 3 = -1, clamped to 0.
                int x = Calc.Clamp(X - hackText.Length / 2, 0, Level.Width - hackText.Length);

                // While digits are still being resolved, the live digit is highlighted. Once
                // hackDigit reaches the caption length, the success text flashes instead.
                if (hackDigit < hackText.Length)
                {
                    View.Text(x, y++, hackText, Colors.HackingDone);
                    for (int i = 0; i < hackNumber.Length; i++)
                    {
                        Color4 color = i == hackDigit ? Colors.HackingLive : Colors.HackingDone;
                        View.Set(x + i, y, hackNumber[i], color);
                    }
                }
                else
                {
                    Color4 color = Time.Flicker(0.1f) ? Colors.HackingDone : Colors.HackingLive;
                    View.Text(x, y, successText, color);
                    View.Text(x, y + 1, hackNumber, color);
                }
            }
        }

        public void StopHacking() => hacking = false;

        public IEnumerator Hack()
        {
            hacking = true;

            string finalNumber = string.Empty;
            // The target number has as many random digits as the caption has characters (seven).
            for (int i = 0; i < hackText.Length; i++) finalNumber += Rand.Int(10).ToString();

            // The last unit of HackTime is held back for the success display. If HackTime is 1 or
            // less, the loop is skipped.
            float dur = HackTime - 1;
            float delay = 0;
            for (float t = 0; t < dur; t += Time.Delta)
            {
                delay -= Time.Delta;
                if (delay < 0)
                {
                    // The display refreshes every 0.05, not every frame. delay starts at 0, so the
                    // first refresh happens on the first pass.
                    delay += 0.05f;
                    // Progress maps to how many digits are final. For example, with HackTime 5,
                    // dur is 4, and at t = 2 i = (int)(0.5 * 7) = 3. That shows three final
                    // digits, one random live digit and three '#'.
                    int i = (int)((t / dur) * finalNumber.Length);
                    hackNumber = finalNumber.Substring(0, i);
                    hackNumber += Rand.Int(10).ToString();
                    while (hackNumber.Length < finalNumber.Length) hackNumber += '#';
                    hackDigit = i;
                }
                yield return null;
            }

            hackNumber = finalNumber;
            hackDigit = hackNumber.Length;
            RequiresHacking = false;
            Color = Colors.Terminal;
            // The yield waits HackTime - dur, which is 1, while RenderToView flashes the success
            // text; hacking is cleared after that wait.
            yield return HackTime - dur;
            hacking = false;
        }
    }
}
