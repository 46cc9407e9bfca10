// Stand-in for java.lang (Java class library, as the IKVM runtime supplied it): Integer.
namespace java.lang
{
	public sealed class Integer : Object
	{
		private readonly int value;

		public Integer(int value)
		{
			this.value = value;
		}

		public static string toString(int i) => i.ToString(global::System.Globalization.CultureInfo.InvariantCulture);

		// Decimal, optional sign; anything else (null, "", overflow) throws NumberFormatException.
		public static int parseInt(string s)
		{
			long result = Long.parse(s, 10, int.MinValue, int.MaxValue);
			return (int)result;
		}

		public static Integer valueOf(string s) => new Integer(parseInt(s));

		public static int signum(int i) => global::System.Math.Sign(i);

		public int intValue() => value;

		public int compareTo(Integer other) => value.CompareTo(other.value);

		public override string toString() => toString(value);

		public override bool equals(object o) => o is Integer i && i.value == value;

		public override int hashCode() => value;
	}
}
