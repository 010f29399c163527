/*
 * Holds the service's name as a constant string.
 */
namespace Lorvinix.SermonWriterApi.Client
{
    public static class ServiceInfo
    {
        public const string ServiceName = "SermonWriter";
    }
}
