// Stand-in for Apache HttpClient 4.x (org.apache.http.auth): credentials and their scope.
namespace org.apache.http.auth
{
	public interface Credentials
	{
	}

	public interface AuthScheme
	{
	}

	public class AuthScope : java.lang.Object
	{
		private readonly string host;
		private readonly int port;

		// A null host means any host; port -1 means any port.
		public AuthScope(string host, int port)
		{
			this.host = host;
			this.port = port < 0 ? -1 : port;
		}

		// Whether this (stored) scope covers the given (looked-up) one.
		internal bool covers(AuthScope other) =>
			(host == null || other.host == null || host.Equals(other.host, global::System.StringComparison.OrdinalIgnoreCase))
			&& (port == -1 || other.port == -1 || port == other.port);
	}

	public class UsernamePasswordCredentials : java.lang.Object, Credentials
	{
		private readonly string userName;
		private readonly string password;

		public UsernamePasswordCredentials(string userName, string password)
		{
			if (userName == null)
			{
				throw new java.lang.IllegalArgumentException("Username may not be null");
			}
			this.userName = userName;
			this.password = password;
		}

		public string getUserName() => userName;

		internal string getPassword() => password;
	}
}
