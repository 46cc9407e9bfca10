// Stand-in for the JCR 2.0 API (javax.jcr): Repository.
namespace javax.jcr
{
	public interface Repository
	{
	}
}
