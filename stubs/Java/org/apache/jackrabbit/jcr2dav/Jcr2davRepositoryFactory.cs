// Stand-in for Apache Jackrabbit jcr2dav (org.apache.jackrabbit.jcr2dav): Jcr2davRepositoryFactory, finding the JCR repository that answers over WebDAV at a URI.
using System.IO;
using System.Net.Http;
using System.Text;
using System.Xml;

namespace org.apache.jackrabbit.jcr2dav
{
	public class Jcr2davRepositoryFactory : java.lang.Object
	{
		private const string RepositoryUri = "org.apache.jackrabbit.repository.uri";

		// Like Jackrabbit's own client: no system proxy, no redirects followed, no credentials sent.
		private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = false })
		{
			Timeout = System.TimeSpan.FromSeconds(30)
		};

		public Jcr2davRepositoryFactory()
		{
		}

		// Asks the server at the "org.apache.jackrabbit.repository.uri" parameter for its repository
		// descriptors (a WebDAV REPORT). A repository answers with the descriptors XML, or with 401/407 when it
		// wants credentials. Null when the parameter is missing; RepositoryException when nothing answers there.
		public javax.jcr.Repository getRepository(java.util.Map parameters)
		{
			string uri = parameters?.get(RepositoryUri) as string;
			if (uri == null)
				return null;
			if (!System.Uri.TryCreate(uri, System.UriKind.Absolute, out System.Uri address) || (address.Scheme != "http" && address.Scheme != "https"))
				throw new javax.jcr.RepositoryException("Invalid repository URI: " + uri);

			var request = new HttpRequestMessage(new HttpMethod("REPORT"), address)
			{
				Content = new StringContent("<?xml version=\"1.0\" encoding=\"UTF-8\"?><dcr:repositorydescriptors xmlns:dcr=\"http://www.day.com/jcr/webdav/1.0\"/>", Encoding.UTF8, "text/xml")
			};
			request.Headers.Add("Depth", "0");
			try
			{
				using (HttpResponseMessage response = Client.Send(request))
				{
					int status = (int)response.StatusCode;
					if (status == 401 || status == 407)
						return new Repository();
					if (status < 200 || status >= 300)
						throw new javax.jcr.RepositoryException("Unexpected response from " + uri + ": " + status + " " + response.ReasonPhrase);
					using (Stream body = response.Content.ReadAsStream())
					using (XmlReader reader = XmlReader.Create(body, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
					{
						while (reader.Read())
						{
						}
					}
					return new Repository();
				}
			}
			catch (System.Exception e) when (e is HttpRequestException || e is System.OperationCanceledException || e is IOException || e is XmlException)
			{
				throw new javax.jcr.RepositoryException(e.Message, e);
			}
		}

		private sealed class Repository : java.lang.Object, javax.jcr.Repository
		{
		}
	}
}
