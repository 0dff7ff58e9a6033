using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ObvaVex.Targeting
	{
	/// <summary>
	/// Duration written as an IEC 61131-3 time literal (e.g. "T#1s500ms", "10ms").
	/// </summary>
	public struct Duration
		{
		private static readonly Regex Literal = new Regex(@"^(?:T(?:IME)?#)?(?:(\d+(?:\.\d+)?)(d|h|ms|m|s|us)_?)+$", RegexOptions.IgnoreCase);

		/// <summary>
		/// Value of the duration.
		/// </summary>
		public TimeSpan Value {get;}

		private Duration(TimeSpan value)
			{Value = value;}

		/// <summary>
		/// Parses a time literal. Returns false if the text is not a valid literal.
		/// </summary>
		public static bool TryParse(string text, out Duration duration)
			{
			duration = default;
			Match match = Literal.Match(text?.Trim() ?? string.Empty);
			if (!match.Success)
				return false;

			double ms = 0;
			for (int i = 0; i < match.Groups[1].Captures.Count; i++)
				{
				double amount = double.Parse(match.Groups[1].Captures[i].Value, CultureInfo.InvariantCulture);
				switch (match.Groups[2].Captures[i].Value.ToLowerInvariant())
					{
					case "d": ms += amount * 86400000; break;
					case "h": ms += amount * 3600000; break;
					case "m": ms += amount * 60000; break;
					case "s": ms += amount * 1000; break;
					case "ms": ms += amount; break;
					default: ms += amount / 1000; break;
					}
				}
			duration = new Duration(TimeSpan.FromMilliseconds(ms));
			return true;
			}

		/// <summary>
		/// Gets the duration as a time literal.
		/// </summary>
		public override string ToString()
			{
			var text = new StringBuilder("T#");
			if (Value.Days > 0) text.Append(Value.Days).Append('d');
			if (Value.Hours > 0) text.Append(Value.Hours).Append('h');
			if (Value.Minutes > 0) text.Append(Value.Minutes).Append('m');
			if (Value.Seconds > 0) text.Append(Value.Seconds).Append('s');
			if (Value.Milliseconds > 0 || text.Length == 2) text.Append(Value.Milliseconds).Append("ms");
			return text.ToString();
			}
		}
	}
