/*
 * Models an error response body with a message and a code, and keeps one known code as a shared
 * constant.
 */
namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	using Newtonsoft.Json;

	public static class BadRequestCode
	{
		public static readonly string WrongServerId = "wrongServerId";
	}

	public sealed class BadRequestResponseDto
	{
		/// <summary>
		/// The message is bound from the short JSON field msg. The code keeps its default property
		/// name.
		/// </summary>
		[JsonProperty("msg")]
		public string Message { get; set; }

		public string Code { get; set; }
	}
}
