using System;
using Lorvinix.Sync.V3;

namespace Lorvinix.SermonWriterApi.Client
{
	/// <summary>
	/// A sermon sync item: a document heading, a block or a tombstone.
	/// </summary>
	public abstract class SermonWriterSyncItem : SyncItem
	{
		/// <summary>
		/// The base constructor receives the sync id as its rendered string, not as the parsed
		/// SyncId.
		/// </summary>
		protected SermonWriterSyncItem(SyncId id, bool isDeleted, long? version, int? epoch, DateTimeOffset modifiedDate, string serializedSyncTraits)
			: base(id.Render(), isDeleted, version, epoch, modifiedDate, serializedSyncTraits)
		{
		}
	}
}
