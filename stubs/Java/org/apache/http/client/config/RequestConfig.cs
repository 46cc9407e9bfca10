// Stand-in for Apache HttpClient 4.x (org.apache.http.client.config.RequestConfig): per-request proxy setting.
namespace org.apache.http.client.config
{
	public class RequestConfig : java.lang.Object
	{
		private readonly HttpHost proxy;

		private RequestConfig(HttpHost proxy)
		{
			this.proxy = proxy;
		}

		public static Builder custom() => new Builder();

		internal HttpHost getProxy() => proxy;

		/// <summary>
		/// Only a proxy can be set, unlike the library's builder, which also takes timeouts.
		/// </summary>
		public class Builder : java.lang.Object
		{
			private HttpHost proxy;

			internal Builder()
			{
			}

			public Builder setProxy(HttpHost proxy)
			{
				this.proxy = proxy;
				return this;
			}

			public RequestConfig build() => new RequestConfig(proxy);
		}
	}
}
