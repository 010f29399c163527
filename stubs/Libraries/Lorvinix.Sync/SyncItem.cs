// Stand-in for Lorvinix.Sync (Lorvinix.Sync.V3): the base of every sync item, written from its callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lorvinix.Sync.V3
{
	public enum SyncItemKind
	{
		Document,
		DocumentHeading,
		Block,
	}

	/// <summary>
	/// An item that is synced: its rendered sync id, its version and epoch on the server, and its traits as JSON.
	/// </summary>
	public abstract class SyncItem
	{
		protected SyncItem(string renderedSyncId, bool isDeleted, long? version, int? epoch, DateTimeOffset modifiedDate, string serializedSyncTraits)
		{
			RenderedSyncId = renderedSyncId;
			IsDeleted = isDeleted;
			Version = version;
			Epoch = epoch;
			ModifiedDate = modifiedDate;
			ExtraPropertiesJson = serializedSyncTraits;
		}

		public string RenderedSyncId { get; }

		public bool IsDeleted { get; }

		public long? Version { get; }

		public int? Epoch { get; }

		public DateTimeOffset ModifiedDate { get; }

		public string ExtraPropertiesJson { get; }
	}

	/// <summary>
	/// An item that came down from the server but did not pass validation.
	/// </summary>
	public sealed class InvalidSyncItem : SyncItem
	{
		public InvalidSyncItem(string syncId, IEnumerable<string> validationErrors, bool isDeleted, long? version, int? epoch, DateTimeOffset modifiedDate, string serializedSyncTraits = null)
			: base(syncId, isDeleted, version, epoch, modifiedDate, serializedSyncTraits)
		{
			ValidationErrors = (validationErrors ?? Enumerable.Empty<string>()).ToList().AsReadOnly();
		}

		public ReadOnlyCollection<string> ValidationErrors { get; }
	}

	/// <summary>
	/// The id of a sync item: a document ("{docId}"), its heading ("{docId}/heading") or one of its blocks ("{docId}/blocks/{blockId}").
	/// </summary>
	public sealed class SyncId
	{
		private SyncId(SyncItemKind kind, string docId, string blockId)
		{
			Kind = kind;
			DocId = docId;
			BlockId = blockId;
		}

		public SyncItemKind Kind { get; }

		public string DocId { get; }

		public string BlockId { get; }

		public static SyncId CreateHeadingId(string docId) => new SyncId(SyncItemKind.DocumentHeading, docId, null);

		public static SyncId Parse(string syncId) => TryParse(syncId) ?? throw new FormatException("Invalid sync id: " + syncId);

		public static SyncId TryParse(string syncId)
		{
			var parts = syncId?.Split('/');
			if (parts == null || !parts.All(IsValidPart))
				return null;
			if (parts.Length == 1)
				return new SyncId(SyncItemKind.Document, parts[0], null);
			if (parts.Length == 2 && parts[1] == "heading")
				return new SyncId(SyncItemKind.DocumentHeading, parts[0], null);
			if (parts.Length == 3 && parts[1] == "blocks")
				return new SyncId(SyncItemKind.Block, parts[0], parts[2]);
			return null;
		}

		public string Render()
		{
			switch (Kind)
			{
			case SyncItemKind.DocumentHeading:
				return DocId + "/heading";
			case SyncItemKind.Block:
				return DocId + "/blocks/" + BlockId;
			default:
				return DocId;
			}
		}

		private static bool IsValidPart(string part) => part.Length != 0 && part.All(ch => char.IsAsciiLetterOrDigit(ch) || ch == '-' || ch == '_');
	}
}
