// Stand-in for Apache HttpClient 4.x (org.apache.http.impl.auth.BasicScheme): HTTP Basic authentication.
namespace org.apache.http.impl.auth
{
	public class BasicScheme : java.lang.Object, org.apache.http.auth.AuthScheme
	{
		public BasicScheme()
		{
		}

		// "Basic " + base64 of "user:password" in ASCII (other characters become '?').
		internal static string authenticate(org.apache.http.auth.UsernamePasswordCredentials credentials)
		{
			string password = credentials.getPassword() ?? "null";
			byte[] bytes = global::System.Text.Encoding.ASCII.GetBytes(credentials.getUserName() + ":" + password);
			return "Basic " + global::System.Convert.ToBase64String(bytes);
		}
	}
}
