namespace Lorvinix.SermonWriterApi.Client
{
    /// <summary>
    /// How speaker highlights are rendered to rich text.
    /// </summary>
    public enum SermonHighlightRendering
    {
        /// <summary>
        /// NamedStyle is the zero value, so a default-initialized setting means NamedStyle.
        /// </summary>
        NamedStyle,
        SurfaceText,
        None,
    }
}
