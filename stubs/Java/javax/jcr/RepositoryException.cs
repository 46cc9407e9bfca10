// Stand-in for the JCR 2.0 API (javax.jcr): RepositoryException.
namespace javax.jcr
{
	public class RepositoryException : java.lang.Exception
	{
		public RepositoryException(string message) : base(message)
		{
		}

		public RepositoryException(string message, System.Exception cause) : base(message, cause)
		{
		}
	}
}
