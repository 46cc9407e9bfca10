// Stand-in for java.util.Date and java.util.Calendar (Java class library).
using System;
using System.Globalization;

namespace java.util
{
	public class Date : java.lang.Object
	{
		private readonly long time;

		public Date() : this(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) { }

		/// <summary>date is milliseconds since 1970-01-01 UTC.</summary>
		public Date(long date)
		{
			time = date;
		}

		public virtual long getTime() => time;

		/// <summary>For example "5 Jan 2024 09:03:07 GMT".</summary>
		public virtual string toGMTString()
		{
			return DateTimeOffset.FromUnixTimeMilliseconds(time).UtcDateTime.ToString("d MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture);
		}
	}

	public class Calendar : java.lang.Object
	{
		private readonly long time;

		private Calendar(long time)
		{
			this.time = time;
		}

		/// <summary>A calendar set to the current time.</summary>
		public static Calendar getInstance() => new Calendar(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

		public virtual Date getTime() => new Date(time);
	}
}
