using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Gaia.Engine;

namespace Terminal
{
	/// <summary>
	/// The message log beside the map. The newest message sits just above the command line and
	/// older ones move up until they scroll off the top. Text may colour parts of itself with
	/// "$name{...}", where name is a Colors field.
	/// </summary>
	public class Log
	{
		const int prefixX = 26;
		const int textX = 28;
		const int width = View.Cols - textX - 1;
		const int bottom = 15;
		const float anim = 0.2f;
		const int barWidth = 10;

		private List<Message> messages = new List<Message>();

		/// <summary>
		/// A message stays until it scrolls off or its Duration passes; a Duration of 0 never
		/// expires.
		/// </summary>
		public Message Add(char prefix, string text, Color4 color)
		{
			var m = new Message();
			m.Prefix = prefix;
			SetText(m, text, color);
			messages.Add(m);
			return m;
		}

		public Message Command(string text) => Add(Chars.CommandPrefix, text, Colors.Command);
		public Message Error(string text) => Add(Chars.ErrorPrefix, text, Colors.Error);
		public Message Warning(string text) => Add(Chars.AlertPrefix, text, Colors.Error);
		public Message Alert(string text) => Add(Chars.AlertPrefix, text, Colors.Alert);

		/// <summary>
		/// Every message shown now expires within the given seconds.
		/// </summary>
		public void TimeoutAll(float seconds)
		{
			foreach (var m in messages)
			{
				float end = m.Timer + seconds;
				if (m.Duration <= 0 || m.Duration > end)
					m.Duration = end;
			}
		}

		public IEnumerator LoadingBar(string text, float duration) => LoadingBar(text, duration, null, Colors.Loading);
		public IEnumerator LoadingBar(string text, float duration, Action onComplete) => LoadingBar(text, duration, onComplete, Colors.Loading);

		/// <summary>
		/// Shows the text with a bar that fills over duration seconds, then calls onComplete.
		/// </summary>
		public IEnumerator LoadingBar(string text, float duration, Action onComplete, Color4 color)
		{
			var m = Add(Chars.LoadingPrefix[0], text, color);
			for (float t = 0; t < duration; t += Time.Delta)
			{
				m.Prefix = Chars.LoadingPrefix[(int)(t / 0.1f) % Chars.LoadingPrefix.Length];
				SetText(m, text + " " + Bar(t / duration), color);
				yield return null;
			}
			m.Prefix = Chars.AlertPrefix;
			SetText(m, text + " " + Bar(1), color);
			onComplete?.Invoke();
		}

		/// <summary>
		/// Each cell of the bar fills through the Chars.LoadingBar glyphs, from empty to full.
		/// </summary>
		private static string Bar(float percent)
		{
			int steps = Chars.LoadingBar.Length - 1;
			int filled = (int)(Calc.Clamp(percent, 0f, 1f) * barWidth * steps);
			var bar = new StringBuilder();
			bar.Append(Chars.LoadingLeft);
			for (int i = 0; i < barWidth; i++)
				bar.Append(Chars.LoadingBar[Calc.Clamp(filled - i * steps, 0, steps)]);
			bar.Append(Chars.LoadingRight);
			return bar.ToString();
		}

		/// <summary>
		/// Resolves the colour mark-up into one colour per character, then wraps the text at
		/// spaces to the log's width; a wrap turns a space into a line break.
		/// </summary>
		private static void SetText(Message m, string text, Color4 color)
		{
			var str = new StringBuilder();
			m.Colors.Clear();
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '$')
				{
					int open = text.IndexOf('{', i);
					int close = text.IndexOf('}', open);
					Color4 c = Colors.Get(text.Substring(i + 1, open - i - 1));
					for (int j = open + 1; j < close; j++)
					{
						str.Append(text[j]);
						m.Colors.Add(c);
					}
					i = close;
				}
				else
				{
					str.Append(text[i]);
					m.Colors.Add(color);
				}
			}

			m.LineCount = 1;
			int lineStart = 0, space = -1;
			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] == ' ')
					space = i;
				if (i - lineStart >= width)
				{
					if (space > lineStart)
					{
						str[space] = '\n';
						lineStart = space + 1;
					}
					else
					{
						str.Insert(i, '\n');
						m.Colors.Insert(i, color);
						lineStart = i + 1;
					}
					m.LineCount++;
				}
			}
			m.Text = str.ToString();
		}

		/// <summary>
		/// Runs once per logic step: ages every message, ends the expired ones and drops those
		/// that no longer fit above the command line.
		/// </summary>
		public void Update()
		{
			int lines = 0;
			for (int i = messages.Count - 1; i >= 0; i--)
			{
				var m = messages[i];
				m.Timer += Time.Delta;
				m.Anim = Math.Max(0f, m.Anim - Time.Delta);
				lines += m.LineCount;
				if ((m.Duration > 0 && m.Timer >= m.Duration) || lines > bottom + 1)
				{
					lines -= m.LineCount;
					messages.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// A new message reveals its characters over its first 0.2 seconds.
		/// </summary>
		public void RenderToView()
		{
			var v = Game.View;
			int y = bottom + 1;
			for (int i = messages.Count - 1; i >= 0 && y > 0; i--)
			{
				var m = messages[i];
				y -= m.LineCount;
				int shown = (int)Math.Ceiling(m.Text.Length * (1f - m.Anim / anim));
				int line = y, x = textX;
				if (line >= 0 && m.Colors.Count > 0)
					v.Set(prefixX, line, m.Prefix, m.Colors[0]);
				for (int c = 0; c < shown; c++)
				{
					if (m.Text[c] == '\n')
					{
						line++;
						x = textX;
					}
					else
					{
						if (line >= 0)
							v.Set(x, line, m.Text[c], m.Colors[c]);
						x++;
					}
				}
			}
		}
	}
}
