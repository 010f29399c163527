// Stand-in for Libronix.Utility.Net: a web request being built (method, uri, headers, content), written from its callers.
using System;
using System.Net;
using System.Net.Http;

namespace Libronix.Utility.Net
{
	public abstract class WebServiceRequestBase
	{
		protected WebServiceRequestBase(HttpClient httpClient, Uri uri)
		{
			HttpClient = httpClient;
			Uri = uri;
		}

		public HttpClient HttpClient { get; }

		public Uri Uri { get; }

		public HttpMethod Method { get; protected set; } = HttpMethod.Get;

		public string Accept { get; protected set; }

		public HttpContent Content { get; protected set; }

		public WebHeaderCollection AdditionalHeaders { get; } = new WebHeaderCollection();

		public WebServiceRequestBase WithAdditionalHeaders(WebHeaderCollection headers)
		{
			AdditionalHeaders.Add(headers);
			return this;
		}

		protected HttpRequestMessage CreateRequestMessage()
		{
			var message = new HttpRequestMessage(Method, Uri) { Content = Content };
			if (Accept != null)
				message.Headers.TryAddWithoutValidation("Accept", Accept);
			foreach (string name in AdditionalHeaders)
				message.Headers.TryAddWithoutValidation(name, AdditionalHeaders[name]);
			return message;
		}
	}
}
