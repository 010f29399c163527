/*
 * Drives the sync client against the in-process server shared by the "server" collection, using
 * in-memory repositories as independent clients. Each test creates fresh repositories, makes local
 * changes, runs sync passes through SyncAsync and checks what another repository receives. Other
 * tests check what a cancelled pass leaves behind and how a bad-request code maps to a pass
 * status.
 */
using System.Linq;
using System.Threading.Tasks;
using Lorvinix.SermonWriterApi.Client.Sync;
using Lorvinix.SermonWriterApi.Client.Sync.Dtos;
using Lorvinix.Sync;
using Lorvinix.Sync.V3.Responses;
using Xunit;

namespace Lorvinix.SermonWriterApi.Client.Tests
{
	/// <summary>
	/// Joining the collection gives the constructor the shared ServerFixture, so all these tests
	/// talk to one running server.
	/// </summary>
	[Collection("server")]
	public sealed class SyncClientTests
	{
		public SyncClientTests(ServerFixture server) => m_server = server;

		[Fact]
		public async Task NewSermonReachesOtherClientAndEditsComeBack()
		{
			var (first, second) = (NewRepository(), NewRepository());
			first.CreateSermon("Grace Abounds", "Grace is a gift.", "Receive it.");
			Assert.Equal(SyncStatus.Succeeded, await SyncAsync(first));
			// After a successful pass the new sermon has received a server id, so no document is
			// left without one.
			Assert.Empty(first.GetDocumentsWithoutId());
			Assert.Equal(SyncStatus.Succeeded, await SyncAsync(second));

			var sermon = second.GetSermons().Single(x => x.Title == "Grace Abounds");
			Assert.Equal("Grace Abounds", sermon.Title);
			Assert.Equal(new[] { "Grace is a gift.", "Receive it." }, sermon.Blocks);

			// Index 1 is the second block, "Receive it.".
			second.EditBlock(sermon.DocId, 1, "Receive it with thanks.");
			Assert.Equal(SyncStatus.Succeeded, await SyncAsync(second));
			Assert.Equal(SyncStatus.Succeeded, await SyncAsync(first));
			Assert.Equal(new[] { "Grace is a gift.", "Receive it with thanks." }, first.GetSermons().Single(x => x.DocId == sermon.DocId).Blocks);
		}

		[Fact]
		public async Task BlockWithoutHeadingPullsHeadingFirst()
		{
			var (first, second) = (NewRepository(), NewRepository());
			first.CreateSermon("Hope", "Hope waits.", "Hope sings.");
			await SyncAsync(first);
			await SyncAsync(second);
			var docId = first.GetSermons().Single(x => x.Title == "Hope").DocId;

			// a third client that starts where the second left off only hears of the edited block
			var third = NewRepository();
			// Starting from that milestone, the third client learns only of the block change.
			// Getting the title back shows the heading was fetched for the sermon it did not know.
			third.SetMilestone(second.GetMilestone());
			first.EditBlock(docId, 0, "Hope endures.");
			await SyncAsync(first);
			Assert.Equal(SyncStatus.Succeeded, await SyncAsync(third));
			var sermon = third.GetSermons().Single();
			Assert.Equal("Hope", sermon.Title);
			// Only block 0 changed after the milestone, so block 1 never reaches the third client.
			Assert.Equal(new[] { "Hope endures." }, sermon.Blocks);
		}

		[Fact]
		public async Task CancelledPassStopsBeforeCreatingDocuments()
		{
			var repository = NewRepository();
			repository.CreateSermon("Faith", "Faith hears.");
			// A work state that is already cancelled ends the pass as Cancelled, and the new
			// sermon still has no id.
			Assert.Equal(SyncStatus.Cancelled, await SyncAsync(repository, new WorkState { Canceled = true }));
			Assert.Single(repository.GetDocumentsWithoutId());
		}

		[Fact]
		public async Task BadRequestDecidesPassStatus()
		{
			var repository = NewRepository();
			// A milestone the server cannot parse ends the pass as Cancelled rather than as a
			// failure.
			repository.SetMilestone("not-a-milestone");
			Assert.Equal(SyncStatus.Cancelled, await SyncAsync(repository));
			// a submission that reached the wrong server is a failure, not a synced pass
			Assert.Equal(SyncStatus.ServerFailure, new BadRequestProbe(m_server.CreateClient()).Handle(BadRequestCode.WrongServerId));
		}

		/// <summary>
		/// The static counter gives each repository a distinct client name across all tests of the
		/// class.
		/// </summary>
		private InMemorySermonRepository NewRepository() => new InMemorySermonRepository("client-" + ++s_clientCount);

		private Task<SyncStatus> SyncAsync(InMemorySermonRepository repository, WorkState workState = null) =>
			new SermonWriterSyncClient(() => repository, m_server.CreateClient(), null, null).SyncAsync(workState ?? new WorkState());

		/// <summary>
		/// Subclassing only to reach the protected HandleBadRequest. Its repository factory returns
		/// null because no pass is run.
		/// </summary>
		private sealed class BadRequestProbe : SermonWriterSyncClient
		{
			public BadRequestProbe(SermonWriterClient client)
				: base(() => null, client, null, null)
			{
			}

			public SyncStatus Handle(string code) => HandleBadRequest(new BadRequestResponse { Code = code, Message = "This is another server." });
		}

		private static int s_clientCount;
		private readonly ServerFixture m_server;
	}
}
