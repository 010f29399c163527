// Stand-in for the SermonWriter web service: its calendars and their events, read from a JSON data file shipped beside it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Libronix.Utility.Json;
using Lorvinix.SermonWriterApi.Client.Dtos;
using Microsoft.AspNetCore.Http;
using static Lorvinix.SermonWriterApi.Server.Program;

namespace Lorvinix.SermonWriterApi.Server
{
	// The calendars of the data file. Titles are by language ("en", "es"); a calendar of a region (e.g. "US") is listed for a
	// language of that region ("en-US") or when all regions are asked.
	public sealed class Calendars
	{
		public Calendars(string path) => m_calendars = JsonUtility.FromJson<List<CalendarData>>(File.ReadAllText(path)).AsReadOnly();

		public IResult List(HttpRequest request)
		{
			var language = GetLanguage(request);
			var region = language.Split('-').ElementAtOrDefault(1);
			var includeAllRegions = string.Equals(request.Query["includeAllRegions"], "true", StringComparison.OrdinalIgnoreCase);
			var (page, next) = Page(m_calendars.Where(x => GetTitle(x.Title, language) != null && (includeAllRegions || x.Region == null || string.Equals(x.Region, region, StringComparison.OrdinalIgnoreCase))),
				request.Query["next"], QueryInt(request, "limit") ?? 100);
			return Json(new ListCalendarsResponseDto
			{
				Calendars = page.Select(x => new CalendarDto { Id = x.Id, Title = GetTitle(x.Title, language), Kind = new CalendarKind(x.Kind), DefaultHolidayRegion = x.Region }).ToList(),
				Next = next,
			});
		}

		// The events that overlap the date range, by start date; without a limit, an end date bounds them, else a page holds 100.
		public IResult GetEvents(HttpRequest request, string id)
		{
			var calendar = m_calendars.FirstOrDefault(x => x.Id == id);
			if (calendar == null)
				return Error(404, "notFound", "There is no calendar " + id + ".");
			DateTime? start = ParseDate(request.Query["startDate"]), end = ParseDate(request.Query["endDate"]);
			var language = GetLanguage(request);
			var events = calendar.Events.Select(x => (Event: x, Start: ParseDate(x.StartDate), End: ParseDate(x.EndDate ?? x.StartDate)))
				.Where(x => !(x.End < start) && !(x.Start > end)).OrderBy(x => x.Start);
			var (page, next) = Page(events, request.Query["next"], QueryInt(request, "limit") ?? (end == null ? 100 : int.MaxValue));
			return Json(new GetCalendarEventsResponseDto
			{
				Events = page.Select(x => new CalendarEventDto { StartDate = x.Event.StartDate, EndDate = x.Event.EndDate, Title = GetTitle(x.Event.Title, language) ?? GetTitle(x.Event.Title, "en") }).ToList(),
				Next = next,
			});
		}

		private static string GetLanguage(HttpRequest request) => ((string) request.Query["language"] ?? "en").ToLowerInvariant();

		private static string GetTitle(Dictionary<string, string> titles, string language) => titles.GetValueOrDefault(language) ?? titles.GetValueOrDefault(language.Split('-')[0]);

		private static DateTime? ParseDate(string value) =>
			DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date) ? date.Date : null;

		private sealed class CalendarData
		{
			public string Id { get; set; }
			public string Kind { get; set; }
			public string Region { get; set; }
			public Dictionary<string, string> Title { get; set; }
			public List<EventData> Events { get; set; }
		}

		private sealed class EventData
		{
			public string StartDate { get; set; }
			public string EndDate { get; set; }
			public Dictionary<string, string> Title { get; set; }
		}

		private readonly ReadOnlyCollection<CalendarData> m_calendars;
	}
}
