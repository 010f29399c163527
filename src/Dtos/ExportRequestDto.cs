/*
 * Export request holding the SermonDocumentDto, a language, a published flag and optional
 * identifiers. Every value type here is nullable, so any of them can be left unset.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Libronix.Utility;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class ExportRequestDto
    {
        public Guid? ProclaimPresentationId { get; set; }
        public int? GroupId { get; set; }
        public int? SoundFaithSermonId { get; set; }
        public bool? Published { get; set; }
        public SermonDocumentDto Document { get; set; }
        public string Language { get; set; }
    }
}
