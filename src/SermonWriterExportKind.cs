/*
 * Export targets; Unknown is the default that SermonWriterExportKindMapper gives for unrecognised
 * strings.
 */
namespace Lorvinix.SermonWriterApi.Client
{
    public enum SermonWriterExportKind
    {
        Unknown,
        Proclaim,
        Local,
        SoundFaith,
        SermonPresenter,
    }
}
