// Stand-in for Libronix.Utility.Json.Web: a JSON web service client over HttpClient, written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Libronix.Utility.Net;

namespace Libronix.Utility.Json.Web
{
	public sealed class JsonWebServiceClientSettings
	{
		/// <summary>
		/// The timeout of each request; the HttpClient default when null.
		/// </summary>
		public TimeSpan? Timeout { get; set; }
	}

	/// <summary>
	/// A response whose property named like the HTTP status (OK, Created, NotFound, ...) gets the JSON body, or true where it is a Boolean.
	/// </summary>
	public abstract class AutoWebServiceResponse
	{
	}

	public abstract class JsonWebServiceClientBase
	{
		protected JsonWebServiceClientBase(Uri baseUri, JsonWebServiceClientSettings settings)
		{
			var uri = (baseUri ?? throw new ArgumentNullException(nameof(baseUri))).AbsoluteUri;
			m_baseUri = new Uri(uri.EndsWith("/", StringComparison.Ordinal) ? uri : uri + "/");
			m_httpClient = new HttpClient();
			if (settings?.Timeout != null)
				m_httpClient.Timeout = settings.Timeout.Value;
		}

		/// <summary>
		/// Creates a request to a uri relative to the base uri: each {name} in it takes that parameter, escaped; the other non-null parameters go into the query string.
		/// </summary>
		protected JsonWebServiceRequest<T> CreateRequest<T>(string relativeUri, object parameters = null)
			where T : AutoWebServiceResponse, new()
		{
			var query = new List<string>();
			foreach (var property in parameters?.GetType().GetProperties() ?? Array.Empty<PropertyInfo>())
			{
				var value = FormatParameter(property.GetValue(parameters));
				var template = "{" + property.Name + "}";
				if (relativeUri.Contains(template, StringComparison.Ordinal))
					relativeUri = relativeUri.Replace(template, Uri.EscapeDataString(value ?? ""), StringComparison.Ordinal);
				else if (value != null)
					query.Add(Uri.EscapeDataString(property.Name) + "=" + Uri.EscapeDataString(value));
			}
			if (query.Count != 0)
				relativeUri += (relativeUri.Contains('?') ? "&" : "?") + string.Join("&", query);

			var request = new JsonWebServiceRequest<T>(m_httpClient, new Uri(m_baseUri, relativeUri.TrimStart('/')));
			OnRequestCreated(request);
			return request;
		}

		protected virtual void OnRequestCreated(WebServiceRequestBase request)
		{
		}

		private static string FormatParameter(object value) => value switch
		{
			null => null,
			bool b => b ? "true" : "false",
			IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
			_ => value.ToString(),
		};

		private readonly Uri m_baseUri;
		private readonly HttpClient m_httpClient;
	}

	public sealed class JsonWebServiceRequest<T> : WebServiceRequestBase
		where T : AutoWebServiceResponse, new()
	{
		internal JsonWebServiceRequest(HttpClient httpClient, Uri uri)
			: base(httpClient, uri)
		{
		}

		public JsonWebServiceRequest<T> WithPostMethod()
		{
			Method = HttpMethod.Post;
			return this;
		}

		public JsonWebServiceRequest<T> WithAccept(string accept)
		{
			Accept = accept;
			return this;
		}

		public JsonWebServiceRequest<T> WithJsonContent(object content, JsonOutputSettings settings = null)
		{
			Content = new StringContent(JsonUtility.ToJson(content, settings), Encoding.UTF8, "application/json");
			return this;
		}

		public async Task<T> GetResponseAsync(CancellationToken cancellationToken = default)
		{
			using var message = CreateRequestMessage();
			using var response = await HttpClient.SendAsync(message, cancellationToken).ConfigureAwait(false);
			var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

			var statusNames = Enum.GetNames(typeof(HttpStatusCode)).Where(x => (int) Enum.Parse<HttpStatusCode>(x) == (int) response.StatusCode);
			var property = statusNames.Select(x => typeof(T).GetProperty(x)).FirstOrDefault(x => x != null && x.CanWrite) ??
				throw new HttpRequestException(StringUtility.FormatInvariant("Unexpected HTTP status {0} ({1}) from {2}", (int) response.StatusCode, response.StatusCode, Uri), null, response.StatusCode);

			var result = new T();
			if (property.PropertyType == typeof(bool))
				property.SetValue(result, true);
			else if (body.Length != 0)
				property.SetValue(result, JsonUtility.FromJson(body, property.PropertyType, new JsonInputSettings { IgnoresExtraProperties = true }));
			return result;
		}
	}
}
