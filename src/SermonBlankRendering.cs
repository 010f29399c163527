namespace Lorvinix.SermonWriterApi.Client
{
    /// <summary>
    /// How blanks (fill-in answers) are rendered to rich text.
    /// </summary>
    public enum SermonBlankRendering
    {
        /// <summary>
        /// NamedStyle is the zero value, so a default-initialized setting means NamedStyle.
        /// </summary>
        NamedStyle,
        HideAnswers,
        ShowAnswers,
    }
}
