// Stand-in for java.lang (Java class library, as the IKVM runtime supplied it): Boolean.
namespace java.lang
{
	public sealed class Boolean : Object
	{
		public static readonly Boolean TRUE = new Boolean(true);

		private static readonly Boolean FALSE = new Boolean(false);

		private readonly bool value;

		public Boolean(bool value)
		{
			this.value = value;
		}

		public static Boolean valueOf(bool b) => b ? TRUE : FALSE;

		public bool booleanValue() => value;

		public override string toString() => value ? "true" : "false";

		public override bool equals(object o) => o is Boolean b && b.value == value;

		public override int hashCode() => value ? 1231 : 1237;
	}
}
