// Stand-in for java.util.Arrays (Java class library).
namespace java.util
{
	public static class Arrays
	{
		/// <summary>"[a, b]", with "null" for null elements and for a null array.</summary>
		public static string toString(object[] a)
		{
			if (a == null)
			{
				return "null";
			}
			string[] parts = new string[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				parts[i] = a[i] == null ? "null" : a[i].ToString();
			}
			return "[" + string.Join(", ", parts) + "]";
		}
	}
}
