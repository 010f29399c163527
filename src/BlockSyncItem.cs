/*
 * Immutable sync item for one sermon block: its kind as a wire string, flags, indent, content,
 * style, passage or clipping data, rank and slide groups. The sync fields go to
 * SermonWriterSyncItem, which renders the SyncId for SyncItem. Every other argument is stored as
 * given, and nested objects are shared by reference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lorvinix.Sync.V3;

namespace Lorvinix.SermonWriterApi.Client
{
	public sealed class BlockSyncItem : SermonWriterSyncItem
	{
		/// <summary>
		/// Published limit for Style; the constructor does not check it.
		/// </summary>
		public const int MaxStyleLength = 100;

		public BlockSyncItem(SyncId id, bool isDeleted, long? version, int? epoch, DateTimeOffset modifiedDate,
			string kind, bool question, bool handout, bool needsSlides, int indent, string content, string style,
			Passage passage, Clipping clipping, EditablePassage editablePassage, EditableClipping editableClipping,
			long rank, IEnumerable<SlideGroupInfo> slideGroups, int uiVersion, string serializedSyncTraits)
			: base(id, isDeleted, version, epoch, modifiedDate, serializedSyncTraits)
		{
			Kind = kind;
			Question = question;
			Handout = handout;
			NeedsSlides = needsSlides;
			Indent = indent;
			Content = content;
			Style = style;
			Passage = passage;
			Clipping = clipping;
			EditablePassage = editablePassage;
			EditableClipping = editableClipping;
			Rank = rank;
			// ToList takes a snapshot, so later changes to the caller's sequence don't show; a
			// null sequence stays null rather than becoming empty.
			SlideGroups = slideGroups?.ToList().AsReadOnly();
			UIVersion = uiVersion;
		}

		public string Kind { get; }
		public bool Question { get; }
		public bool Handout { get; }
		public bool NeedsSlides { get; }
		public int Indent { get; }
		public string Content { get; }
		public string Style { get; }
		public Passage Passage { get; }
		public Clipping Clipping { get; }
		public EditablePassage EditablePassage { get; }
		public EditableClipping EditableClipping { get; }
		public long Rank { get; }
		public ReadOnlyCollection<SlideGroupInfo> SlideGroups { get; }
		public int UIVersion { get; }
	}
}
