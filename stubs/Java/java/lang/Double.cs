// Stand-in for java.lang (Java class library, as the IKVM runtime supplied it): Double, the box of JSON decimals.
namespace java.lang
{
	public sealed class Double : Object
	{
		private readonly double value;

		public Double(double value)
		{
			this.value = value;
		}

		public static Double valueOf(double d) => new Double(d);

		public double doubleValue() => value;

		public override string toString() => toString(value);

		public override bool equals(object o) => o is Double d && global::System.BitConverter.DoubleToInt64Bits(d.value) == global::System.BitConverter.DoubleToInt64Bits(value);

		public override int hashCode()
		{
			long bits = global::System.BitConverter.DoubleToInt64Bits(value);
			return (int)(bits ^ (bits >> 32));
		}

		// Java text: "1.0", "0.001", "1.0E7", "1.5E-4", "NaN", "-Infinity"; the shortest round-trip digits.
		public static string toString(double d)
		{
			if (double.IsNaN(d))
				return "NaN";
			if (double.IsInfinity(d))
				return d > 0 ? "Infinity" : "-Infinity";
			string sign = d < 0 || (d == 0 && double.IsNegative(d)) ? "-" : "";
			if (d == 0)
				return sign + "0.0";

			// Split the shortest round-trip text into significant digits and a decimal exponent n (value = 0.digits * 10^n).
			string r = global::System.Math.Abs(d).ToString("R", global::System.Globalization.CultureInfo.InvariantCulture);
			int e = r.IndexOfAny(new[] { 'E', 'e' });
			int exponent = e < 0 ? 0 : int.Parse(r.Substring(e + 1), global::System.Globalization.CultureInfo.InvariantCulture);
			string mantissa = e < 0 ? r : r.Substring(0, e);
			int point = mantissa.IndexOf('.');
			string digits = point < 0 ? mantissa : mantissa.Remove(point, 1);
			int n = (point < 0 ? mantissa.Length : point) + exponent;
			int leading = 0;
			while (leading < digits.Length - 1 && digits[leading] == '0')
				leading++;
			digits = digits.Substring(leading).TrimEnd('0');
			n -= leading;
			if (digits.Length == 0)
				digits = "0";

			if (n >= -2 && n <= 7)
			{
				if (n <= 0)
					return sign + "0." + new string('0', -n) + digits;
				string integer = digits.Length >= n ? digits.Substring(0, n) : digits + new string('0', n - digits.Length);
				string fraction = digits.Length > n ? digits.Substring(n) : "0";
				return sign + integer + "." + fraction;
			}
			return sign + digits[0] + "." + (digits.Length > 1 ? digits.Substring(1) : "0") + "E" + (n - 1);
		}
	}
}
