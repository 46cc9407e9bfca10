// Stand-in for Apache HttpClient 4.x (org.apache.http.client.entity.UrlEncodedFormEntity): a form-encoded body.
namespace org.apache.http.client.entity
{
	public class UrlEncodedFormEntity : org.apache.http.entity.StringEntity
	{
		// ISO-8859-1, as HTTP's default content charset.
		public UrlEncodedFormEntity(java.util.List parameters) : this(parameters, "ISO-8859-1")
		{
		}

		public UrlEncodedFormEntity(java.util.List parameters, string charset) : this(parameters, Charsets.forName(charset ?? "ISO-8859-1"))
		{
		}

		private UrlEncodedFormEntity(java.util.List parameters, global::System.Text.Encoding encoding)
			: base(global::System.Text.Encoding.ASCII.GetBytes(utils.URLEncodedUtils.format(parameters, encoding)), "application/x-www-form-urlencoded; charset=" + Charsets.canonicalName(encoding))
		{
		}
	}
}
