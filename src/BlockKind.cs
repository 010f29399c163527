namespace Lorvinix.SermonWriterApi.Client
{
    /// <summary>
    /// The kind of a sermon block; <see cref="BlockKindMapper"/> maps it to and from its wire string.
    /// </summary>
    public enum BlockKind
    {
        /// <summary>
        /// Unknown has no wire string, so any unrecognized string parses back to it.
        /// </summary>
        Unknown,
        Normal,
        Illustration,
        Paragraph,
        Text,
        Passage,
        Clipping,
        Indented0,
        Indented1,
        Indented2,
        Indented3,
        Indented4,
        BulletedList,
        NumberedList,
    }
}
