/*
 * Holds three identifiers as an export's result, two nullable and one a string.
 */
using System;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class ExportResponseDto
    {
        public int? SoundFaithSermonId { get; set; }
        public Guid? ProclaimPresentationId { get; set; }
        public string SermonPresenterId { get; set; }
    }
}
