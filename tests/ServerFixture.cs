// Starts the stand-in SermonWriter server in-process on a free loopback port, for the tests of the "server" collection.
using System;
using System.Linq;
using Libronix.Utility.Json.Web;
using Lorvinix.SermonWriterApi.Server;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Lorvinix.SermonWriterApi.Client.Tests
{
	/// <summary>
	/// One server is shared by every test class in the "server" collection; xUnit builds it once
	/// and disposes it after the last of them.
	/// </summary>
	[CollectionDefinition("server")]
	public sealed class ServerCollection : ICollectionFixture<ServerFixture>
	{
	}

	public sealed class ServerFixture : IDisposable
	{
		public ServerFixture()
		{
			m_app = Start(out var baseUri);
			BaseUri = baseUri;
		}

		public Uri BaseUri { get; }

		public SermonWriterClient CreateClient(string authorizationHeader = null) => new SermonWriterClient(BaseUri, new JsonWebServiceClientSettings(), authorizationHeader);

		public void Dispose()
		{
			// Stop the host before disposing it.
			m_app.StopAsync().GetAwaiter().GetResult();
			m_app.DisposeAsync().AsTask().GetAwaiter().GetResult();
		}

		/// <summary>
		/// Starts a server with the settings (e.g. "--PageSize", "2") on a free loopback port; the base uri is the port it got.
		/// </summary>
		internal static WebApplication Start(out Uri baseUri, params string[] settings)
		{
			// Port 0 makes the OS pick a free port, so parallel runs don't collide.
			var app = Program.Create(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning", .. settings]);
			app.StartAsync().GetAwaiter().GetResult();
			// Urls holds the bound address only after start. The trailing slash makes relative
			// request paths resolve beneath the base instead of replacing its last segment.
			baseUri = new Uri(app.Urls.Single() + "/");
			return app;
		}

		private readonly WebApplication m_app;
	}
}
