// Stand-in for Apache HttpCore 4.x (org.apache.http.protocol.HttpContext): execution context interface.
namespace org.apache.http.protocol
{
	public interface HttpContext
	{
	}
}
