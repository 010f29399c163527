/*
 * Pairs a group title with an optional group id. Clone copies both values into a new instance that
 * shares no mutable state with the original.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public sealed class GroupInfoDto
    {
        public string Title { get; set; }
        public int? GroupId { get; set; }

        public GroupInfoDto Clone()
        {
            return new GroupInfoDto
            {
                Title = Title,
                GroupId = GroupId
            };
        }
    }
}
