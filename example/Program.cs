// The README's example: syncs a new sermon from one local store to another through a SermonWriter server.
using System;
using System.Threading.Tasks;
using Libronix.Utility.Json.Web;
using Lorvinix.SermonWriterApi.Client;
using Lorvinix.SermonWriterApi.Client.Sync;

/// <summary>
/// Syncs two in-memory stores one after the other through the server at the given address. The
/// first store holds one new sermon and uploads it; the second starts empty, so its sync downloads
/// that sermon.
/// </summary>
internal static class Program
{
	private static async Task<int> Main(string[] args)
	{
		// Without exactly one argument, prints usage and exits with code 2.
		if (args.Length != 1)
		{
			Console.Error.WriteLine("usage: Example <server address>, e.g. http://127.0.0.1:5080/");
			return 2;
		}

		var client = new SermonWriterClient(new Uri(args[0]), new JsonWebServiceClientSettings());
		var first = new InMemorySermonRepository("example-first");
		first.CreateSermon("Grace Abounds", "Grace is a gift, not a wage.", "Receive it with thanks.");
		var second = new InMemorySermonRepository("example-second");

		foreach (var (name, repository) in new[] { ("first", first), ("second", second) })
		{
			// A new sync client is built for each store, and its factory returns that store. The
			// loop runs in order, so the first store's upload finishes before the second store
			// downloads.
			var status = await new SermonWriterSyncClient(() => repository, client, null, null).SyncAsync(new WorkState()).ConfigureAwait(false);
			Console.WriteLine($"{name} store synced: {status}");
			foreach (var (docId, title, blocks) in repository.GetSermons())
				Console.WriteLine($"  {docId} \"{title}\": {string.Join(" | ", blocks)}");
		}
		return 0;
	}
}
