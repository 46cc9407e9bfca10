// Stand-in for java.text (Java class library, as the IKVM runtime supplied it): SimpleDateFormat.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace java.text
{
	// Supports the pattern letters the project uses (E, d, M, y, H, m, s, z) and quoted literals, in the local time zone.
	public class SimpleDateFormat : java.lang.Object
	{
		private readonly List<Field> fields = new List<Field>();
		private readonly DateTimeFormatInfo names;

		public SimpleDateFormat(string pattern) : this(pattern, java.util.Locale.getDefault()) { }

		public SimpleDateFormat(string pattern, java.util.Locale locale)
		{
			if (pattern == null || locale == null)
				throw new java.lang.NullPointerException();
			names = locale.ToCultureInfo().DateTimeFormat;
			Compile(pattern);
		}

		public string format(java.util.Date date)
		{
			DateTimeOffset time = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(date.getTime()), TimeZoneInfo.Local);
			var text = new StringBuilder();
			foreach (Field f in fields)
			{
				switch (f.Letter)
				{
					case '\0': text.Append(f.Literal); break;
					case 'E': text.Append(f.Count >= 4 ? names.GetDayName(time.DayOfWeek) : names.GetAbbreviatedDayName(time.DayOfWeek)); break;
					case 'M':
						if (f.Count >= 4)
							text.Append(names.GetMonthName(time.Month));
						else if (f.Count == 3)
							text.Append(names.GetAbbreviatedMonthName(time.Month));
						else
							text.Append(Pad(time.Month, f.Count));
						break;
					case 'y': text.Append(f.Count == 2 ? Pad(time.Year % 100, 2) : Pad(time.Year, f.Count)); break;
					case 'd': text.Append(Pad(time.Day, f.Count)); break;
					case 'H': text.Append(Pad(time.Hour, f.Count)); break;
					case 'm': text.Append(Pad(time.Minute, f.Count)); break;
					case 's': text.Append(Pad(time.Second, f.Count)); break;
					// Java writes the zone's short name here when it has one, such as "PST", and
					// falls back to GMT+hh:mm only otherwise; this stub always writes the offset
					// form.
					case 'z': text.Append(FormatOffset(time.Offset)); break;
				}
			}
			return text.ToString();
		}

		// Parses from the start of text, ignoring whatever follows the pattern; fields roll over leniently as in Java.
		public java.util.Date parse(string text)
		{
			if (text == null)
				throw new java.lang.NullPointerException();
			int pos = 0;
			int year = 1970, month = 1, day = 1, hour = 0, minute = 0, second = 0;
			TimeSpan? offset = null;
			for (int i = 0; i < fields.Count; i++)
			{
				Field f = fields[i];
				if (f.Letter == '\0')
				{
					if (pos + f.Literal.Length > text.Length || string.CompareOrdinal(text, pos, f.Literal, 0, f.Literal.Length) != 0)
						throw Unparseable(text, pos);
					pos += f.Literal.Length;
					continue;
				}
				while (pos < text.Length && (text[pos] == ' ' || text[pos] == '\t'))
					pos++;
				bool abutting = i + 1 < fields.Count && IsNumeric(fields[i + 1]);
				switch (f.Letter)
				{
					case 'E': MatchName(text, ref pos, names.DayNames, names.AbbreviatedDayNames); break;
					case 'M': month = f.Count >= 3 ? MatchName(text, ref pos, names.MonthNames, names.AbbreviatedMonthNames) + 1 : Number(text, ref pos, abutting ? f.Count : 0); break;
					// Java maps a two-digit year parsed with a "y" or "yy" field into a century
					// window around the present, so "24" becomes 2024; this stub keeps the value
					// as written, so "24" is year 24.
					case 'y': year = Number(text, ref pos, abutting ? f.Count : 0); break;
					case 'd': day = Number(text, ref pos, abutting ? f.Count : 0); break;
					case 'H': hour = Number(text, ref pos, abutting ? f.Count : 0); break;
					case 'm': minute = Number(text, ref pos, abutting ? f.Count : 0); break;
					case 's': second = Number(text, ref pos, abutting ? f.Count : 0); break;
					// Unlike Java, zone names such as "PST" are not recognized here; only the GMT
					// and numeric offset forms parse.
					case 'z': offset = ParseZone(text, ref pos); break;
				}
			}
			try
			{
				DateTime local = new DateTime(year, 1, 1).AddMonths(month - 1).AddDays(day - 1).AddHours(hour).AddMinutes(minute).AddSeconds(second);
				TimeSpan zone = offset ?? TimeZoneInfo.Local.GetUtcOffset(local);
				return new java.util.Date(new DateTimeOffset(local, zone).ToUnixTimeMilliseconds());
			}
			catch (ArgumentException)
			{
				throw Unparseable(text, 0);
			}
		}

		private void Compile(string pattern)
		{
			for (int i = 0; i < pattern.Length;)
			{
				char c = pattern[i];
				if (c == '\'')
				{
					int end = pattern.IndexOf('\'', i + 1);
					if (end < 0)
						throw new java.lang.IllegalArgumentException("Unterminated quote");
					AddLiteral(end == i + 1 ? "'" : pattern.Substring(i + 1, end - i - 1));
					i = end + 1;
				}
				else if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
				{
					// Java accepts further pattern letters, for example a, h, S and Z, which throw
					// here.
					if ("EMydHmsz".IndexOf(c) < 0)
						throw new java.lang.IllegalArgumentException("Illegal pattern character '" + c + "'");
					int count = 1;
					while (i + count < pattern.Length && pattern[i + count] == c)
						count++;
					fields.Add(new Field { Letter = c, Count = count });
					i += count;
				}
				else
				{
					AddLiteral(c.ToString());
					i++;
				}
			}
		}

		private void AddLiteral(string literal)
		{
			if (fields.Count > 0 && fields[fields.Count - 1].Letter == '\0')
				fields[fields.Count - 1].Literal += literal;
			else
				fields.Add(new Field { Literal = literal });
		}

		private static bool IsNumeric(Field f) => f.Letter != '\0' && f.Letter != 'E' && f.Letter != 'z' && !(f.Letter == 'M' && f.Count >= 3);

		// Digits at pos; exactly width of them when width > 0 (a numeric field follows directly).
		private static int Number(string text, ref int pos, int width)
		{
			int start = pos;
			int value = 0;
			while (pos < text.Length && text[pos] >= '0' && text[pos] <= '9' && (width == 0 || pos - start < width) && value < 100000000)
				value = value * 10 + (text[pos++] - '0');
			if (pos == start)
				throw Unparseable(text, start);
			return value;
		}

		// Index of the longest full or abbreviated name at pos, compared case-insensitively.
		private static int MatchName(string text, ref int pos, string[] full, string[] abbreviated)
		{
			int best = -1;
			int bestLength = 0;
			foreach (string[] list in new[] { full, abbreviated })
			{
				for (int i = 0; i < list.Length; i++)
				{
					string name = list[i];
					if (name.Length > bestLength && pos + name.Length <= text.Length
						&& string.Compare(text, pos, name, 0, name.Length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						best = i;
						bestLength = name.Length;
					}
				}
			}
			if (best < 0)
				throw Unparseable(text, pos);
			pos += bestLength;
			return best;
		}

		// "GMT", "GMT+hh:mm", "GMT+h:mm", or RFC 822 "+hhmm"/"-hhmm".
		private static TimeSpan ParseZone(string text, ref int pos)
		{
			bool gmt = pos + 3 <= text.Length && string.Compare(text, pos, "GMT", 0, 3, StringComparison.OrdinalIgnoreCase) == 0;
			int p = gmt ? pos + 3 : pos;
			if (p >= text.Length || (text[p] != '+' && text[p] != '-'))
			{
				if (!gmt)
					throw Unparseable(text, pos);
				pos = p;
				return TimeSpan.Zero;
			}
			int sign = text[p++] == '-' ? -1 : 1;
			int hours = Digit(text, p++);
			if (hours < 0)
				throw Unparseable(text, pos);
			if (Digit(text, p) >= 0)
				hours = hours * 10 + Digit(text, p++);
			else if (!gmt)
				throw Unparseable(text, pos);
			if (gmt && (p >= text.Length || text[p++] != ':'))
				throw Unparseable(text, pos);
			int tens = Digit(text, p);
			int units = Digit(text, p + 1);
			if (tens < 0 || units < 0 || hours > 23 || tens * 10 + units > 59)
				throw Unparseable(text, pos);
			pos = p + 2;
			return TimeSpan.FromMinutes(sign * (hours * 60 + tens * 10 + units));
		}

		private static int Digit(string text, int pos) => pos < text.Length && text[pos] >= '0' && text[pos] <= '9' ? text[pos] - '0' : -1;

		private static string Pad(int value, int width) => value.ToString(CultureInfo.InvariantCulture).PadLeft(width, '0');

		private static string FormatOffset(TimeSpan offset)
		{
			int minutes = (int)offset.TotalMinutes;
			string sign = minutes < 0 ? "-" : "+";
			minutes = Math.Abs(minutes);
			return "GMT" + sign + Pad(minutes / 60, 2) + ":" + Pad(minutes % 60, 2);
		}

		private static ParseException Unparseable(string text, int offset) => new ParseException("Unparseable date: \"" + text + "\"", offset);

		private sealed class Field
		{
			public char Letter;
			public int Count;
			public string Literal;
		}
	}
}
