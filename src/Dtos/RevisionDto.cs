/*
 * One revision: the modifying user's id and the modification time, both required.
 */
using System;

namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public class RevisionDto
    {
        public int UserId { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
