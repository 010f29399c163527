namespace Lorvinix.SermonWriterApi.Client
{
    public enum SermonWriterResponseCode
    {
        /// <summary>
        /// A code that is missing or not known.
        /// </summary>
        Unknown,
        Maintenance,
        Busy,
        /// <summary>
        /// When a bad request carries WrongServer, the sync ends as ServerFailure. Every other code
        /// cancels it.
        /// </summary>
        WrongServer,
        Other,
    }
}
