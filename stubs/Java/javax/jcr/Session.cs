// Stand-in for the JCR 2.0 API (javax.jcr): Session.
namespace javax.jcr
{
	public interface Session
	{
	}
}
