// Stand-in for java.lang (Java class library, as the IKVM runtime supplied it): StringBuilder.
namespace java.lang
{
	public sealed class StringBuilder : Object
	{
		private readonly global::System.Text.StringBuilder text = new global::System.Text.StringBuilder();

		public StringBuilder() { }

		// A null string appends "null", as in Java.
		public StringBuilder append(string s)
		{
			text.Append(s ?? "null");
			return this;
		}

		public StringBuilder append(object o)
		{
			text.Append(String.valueOf(o));
			return this;
		}

		/// <summary>
		/// A char argument binds here, since there is no char overload, and appends its code number
		/// where Java appends the character.
		/// </summary>
		public StringBuilder append(int i)
		{
			text.Append(Integer.toString(i));
			return this;
		}

		public StringBuilder append(long l)
		{
			text.Append(l.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
			return this;
		}

		public int length() => text.Length;

		public StringBuilder deleteCharAt(int index)
		{
			if (index < 0 || index >= text.Length)
				throw new StringIndexOutOfBoundsException("index " + index + ",length " + text.Length);
			text.Remove(index, 1);
			return this;
		}

		public int lastIndexOf(string str) => String.instancehelper_lastIndexOf(text.ToString(), str);

		public override string toString() => text.ToString();
	}
}
