// Stand-in for the SermonWriter web service: builds the in-memory service and maps each SermonWriterClient call to its handler.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Libronix.Utility.Json;
using Lorvinix.SermonWriterApi.Client.Dtos;
using Lorvinix.SermonWriterApi.Client.Sync.Dtos;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace Lorvinix.SermonWriterApi.Server
{
	public static class Program
	{
		public static void Main(string[] args) => Create(args).Run();

		// Builds the app. Settings (e.g. --ServerId abc on the command line): ServerId; PreviousServerIds, comma-separated, oldest
		// first (the epoch is their count); PageSize, the items of a sync/down page; CalendarsFile, the calendars' JSON data file.
		public static WebApplication Create(string[] args)
		{
			var builder = WebApplication.CreateBuilder(args);
			var settings = builder.Configuration;
			var service = new SermonWriterService(settings["ServerId"] ?? "sermonwriter-standin",
				(settings["PreviousServerIds"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
				settings.GetValue("PageSize", 100));
			var calendars = new Calendars(settings["CalendarsFile"] ?? Path.Combine(AppContext.BaseDirectory, "calendars.json"));

			var app = builder.Build();
			app.Use(async (context, next) =>
			{
				try
				{
					await next(context);
				}
				catch (JsonException e)
				{
					await Error(400, "other", "The body is not the expected JSON: " + e.Message).ExecuteAsync(context);
				}
			});

			app.MapGet("/sync", () => service.GetServerId());
			app.MapPost("/sync/docs", async (HttpRequest r) => service.CreateDocument(r, await ReadAsync<CreateDocumentHeadingDto>(r)));
			app.MapPost("/sync/up", async (HttpRequest r) => service.Upload(r, await ReadAsync<SubmitItemsRequestDto>(r)));
			app.MapGet("/sync/down", (HttpRequest r) => service.GetLatestItems(r));
			app.MapGet("/sync/docs/{**id}", (string id, HttpRequest r) => service.GetItem(r, id));
			app.MapPost("/sync/exports/withoutExtras", async (HttpRequest r) => service.GetExportsWithoutExtras(await ReadAsync<DocumentExportsWithoutExtrasRequestDto>(r)));
			app.MapPost("/documents/{id}/export", async (string id, HttpRequest r) => service.Export(id, r.Query["kinds"], await ReadAsync<ExportRequestDto>(r)));
			app.MapPost("/documents/{id}/duplicateAsCurrentUser", (string id, HttpRequest r) => service.Duplicate(r, id));
			app.MapPost("/documents/find", async (HttpRequest r) => service.Find(await ReadAsync<FindSermonDocumentsRequestDto>(r)));
			app.MapPost("/import/csv", async (HttpRequest r) => service.ImportCsv(await ReadAsync<ImportCsvRequestDto>(r)));
			app.MapPost("/import/word", async (HttpRequest r) => service.ImportWord(await ReadAsync<ImportWordRequestDto>(r)));
			app.MapGet("/revisionHistory/{id}", (string id, HttpRequest r) => service.GetRevisionHistory(id, QueryInt(r, "limit") ?? 2000));
			app.MapGet("/revisionHistory/{id}/blocksAtDateTime", (string id, HttpRequest r) => service.GetBlocksAtDateTime(r, id));
			app.MapGet("/suggestions/{field}/{input}", (string field, string input, HttpRequest r) => service.GetSuggestions(field, input));
			app.MapGet("/calendars", (HttpRequest r) => calendars.List(r));
			app.MapGet("/calendars/{id}/events", (string id, HttpRequest r) => calendars.GetEvents(r, id));
			return app;
		}

		// Writes the value as the client reads it: Newtonsoft JSON through JsonUtility, with the DTOs' own attributes and converters.
		internal static IResult Json(object value, int status = 200) => Results.Content(JsonUtility.ToJson(value), "application/json", Encoding.UTF8, status);

		internal static IResult Error(int status, string code, string message) => Json(new BadRequestResponseDto { Code = code, Message = message }, status);

		internal static int? QueryInt(HttpRequest request, string name) =>
			int.TryParse(request.Query[name], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value) ? value : null;

		// A page of the items: next is the offset of the page, and is given back for the following page when more items remain.
		internal static (T[] Page, string Next) Page<T>(IEnumerable<T> items, string next, int limit)
		{
			var offset = int.TryParse(next, NumberStyles.None, CultureInfo.InvariantCulture, out var value) ? value : 0;
			var all = items.ToList();
			var page = all.Skip(offset).Take(Math.Max(1, limit)).ToArray();
			return (page, offset + page.Length < all.Count ? (offset + page.Length).ToString(CultureInfo.InvariantCulture) : null);
		}

		private static async Task<T> ReadAsync<T>(HttpRequest request)
		{
			using var reader = new StreamReader(request.Body);
			return JsonUtility.FromJson<T>(await reader.ReadToEndAsync()) ?? throw new JsonSerializationException("The body must be set.");
		}
	}
}
