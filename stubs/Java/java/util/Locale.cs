// Stand-in for java.util.Locale (Java class library).
using System.Globalization;

namespace java.util
{
	public sealed class Locale : java.lang.Object
	{
		private static volatile Locale defaultLocale = FromCulture(CultureInfo.CurrentCulture);
		private readonly string language;
		private readonly string country;

		public Locale(string language, string country)
		{
			if (language == null || country == null)
			{
				throw new java.lang.NullPointerException();
			}
			this.language = language.ToLowerInvariant();
			this.country = country.ToUpperInvariant();
		}

		public static Locale getDefault() => defaultLocale;

		/// <summary>Changes only this library's default, not the process culture.</summary>
		public static void setDefault(Locale newLocale)
		{
			defaultLocale = newLocale ?? throw new java.lang.NullPointerException("Can't set default locale to NULL");
		}

		/// <summary>The .NET culture for this locale; the invariant culture when .NET does not know it.</summary>
		internal CultureInfo ToCultureInfo()
		{
			try
			{
				return CultureInfo.GetCultureInfo(country.Length == 0 ? language : language + "-" + country);
			}
			catch (CultureNotFoundException)
			{
				return CultureInfo.InvariantCulture;
			}
		}

		private static Locale FromCulture(CultureInfo culture)
		{
			string[] parts = culture.Name.Split('-');
			return parts[0].Length == 0 ? new Locale("en", "US") : new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
		}
	}
}
