/*
 * Deleted sync item: it always passes isDeleted as true and null serialized sync traits to the
 * base.
 */
using System;
using Lorvinix.Sync.V3;

namespace Lorvinix.SermonWriterApi.Client
{
	/// <summary>
	/// A deleted sync item.
	/// </summary>
	public sealed class TombstoneSyncItem : SermonWriterSyncItem
	{
		public TombstoneSyncItem(SyncId id, long? version, int? epoch, DateTimeOffset modifiedDate)
			: base(id, true, version, epoch, modifiedDate, null)
		{
		}
	}
}
