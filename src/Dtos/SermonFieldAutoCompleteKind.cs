/*
 * Names the sermon field that auto-completion works on.
 */
namespace Lorvinix.SermonWriterApi.Client.Dtos
{
    public enum SermonFieldAutoCompleteKind
    {
        Author,
        Series,
        Topic,
        Venue,
        Service,
    }
}
