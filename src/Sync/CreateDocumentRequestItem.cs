/*
 * Holds the pairing of a document's local integer ID with its Guid, so the sync client can create
 * that document on the server.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync
{
	using System;

	public sealed class CreateDocumentRequestItem
	{
		private readonly int m_internalId;
		private readonly Guid m_externalId;

		public CreateDocumentRequestItem(int internalId, Guid externalId)
		{
			m_internalId = internalId;
			m_externalId = externalId;
		}

		public int InternalId
		{
			get
			{
				return m_internalId;
			}
		}

		public Guid ExternalId
		{
			get
			{
				return m_externalId;
			}
		}
	}
}
