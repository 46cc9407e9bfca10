// Stand-in for java.lang (Java class library, as the IKVM runtime supplied it): Long, the box of JSON integers.
namespace java.lang
{
	public sealed class Long : Object
	{
		private readonly long value;

		public Long(long value)
		{
			this.value = value;
		}

		public static Long valueOf(long l) => new Long(l);

		public static long parseLong(string s) => parse(s, 10, long.MinValue, long.MaxValue);

		public static long parseLong(string s, int radix) => parse(s, radix, long.MinValue, long.MaxValue);

		public long longValue() => value;

		public int intValue() => (int)value;

		public override string toString() => value.ToString(global::System.Globalization.CultureInfo.InvariantCulture);

		public override bool equals(object o) => o is Long l && l.value == value;

		public override int hashCode() => (int)(value ^ (value >> 32));

		// Java's parsing rules: optional '+' or '-', at least one ASCII digit of the radix, no overflow.
		internal static long parse(string s, int radix, long min, long max)
		{
			if (s == null)
				throw new NumberFormatException("Cannot parse null string: null");
			if (radix < 2 || radix > 36)
				throw new NumberFormatException("radix " + radix + " out of range");
			int i = 0;
			bool negative = false;
			if (s.Length > 0 && (s[0] == '-' || s[0] == '+'))
			{
				negative = s[0] == '-';
				i = 1;
			}
			if (i == s.Length)
				throw NumberFormatException.forInputString(s);
			// Accumulate negatively so that long.MinValue parses.
			long limit = negative ? min : -max;
			long multiplyMin = limit / radix;
			long result = 0;
			for (; i < s.Length; i++)
			{
				int digit = Digit(s[i], radix);
				if (digit < 0 || result < multiplyMin)
					throw NumberFormatException.forInputString(s);
				result *= radix;
				if (result < limit + digit)
					throw NumberFormatException.forInputString(s);
				result -= digit;
			}
			return negative ? result : -result;
		}

		private static int Digit(char c, int radix)
		{
			int d = c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'z' ? c - 'a' + 10 : c >= 'A' && c <= 'Z' ? c - 'A' + 10 : -1;
			return d < radix ? d : -1;
		}
	}
}
