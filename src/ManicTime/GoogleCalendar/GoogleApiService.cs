/*
 * Reads Google Calendar data for the timeline through the client library's request objects. Every
 * list call follows NextPageToken until it is null, so callers always get every page.
 * GetCalendarEventsAsync fetches the calendar list itself and keeps only the requested ids. It
 * then pages through each kept calendar's events in the time window and converts each event to a
 * CalendarEvent with local times. The colour map comes from the caller, normally read once through
 * GetColorsAsync, and each group's colour is resolved from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

namespace ManicTime.GoogleCalendar
{
    /// <summary>Reads the user's calendars, their colours and their events from the Google Calendar API.</summary>
    public static class GoogleApiService
    {
        /// <summary>Every calendar in the user's list, all pages.</summary>
        public static async Task<CalendarList> GetCalendarListAsync(CalendarService service)
        {
            var entries = new List<CalendarListEntry>();
            // A null token asks for the first page; each later pass sends the token that the
            // previous page returned.
            string? pageToken = null;
            do
            {
                var request = service.CalendarList.List();
                request.PageToken = pageToken;
                var page = await request.ExecuteAsync().ConfigureAwait(false);
                // A page without an items list adds nothing instead of throwing.
                entries.AddRange(page.Items ?? []);
                pageToken = page.NextPageToken;
            }
            while (pageToken != null);
            return new CalendarList { Items = entries };
        }

        /// <summary>The calendar colours by colour id.</summary>
        public static async Task<IDictionary<string, ColorDefinition>> GetColorsAsync(CalendarService service) =>
            (await service.Colors.Get().ExecuteAsync().ConfigureAwait(false)).Calendar ?? new Dictionary<string, ColorDefinition>();

        /// <summary>
        /// One group for each of the given calendars, in the user's list order, holding its events
        /// (occurrences of recurring ones) that overlap from to to.
        /// </summary>
        public static async Task<CalendarEventGroup[]> GetCalendarEventsAsync(CalendarService service, DateTime from, DateTime to,
            string[] calendarIds, IDictionary<string, ColorDefinition> colors)
        {
            // Items is never null here, because GetCalendarListAsync always sets it. The result
            // follows the user's list order, not the order of calendarIds. Ids that are not in the
            // list are dropped without an error, and a repeated id still yields one group.
            var calendars = (await GetCalendarListAsync(service).ConfigureAwait(false)).Items!.Where(c => calendarIds.Contains(c.Id));
            var groups = new List<CalendarEventGroup>();
            foreach (var calendar in calendars)
            {
                var events = new List<CalendarEvent>();
                string? pageToken = null;
                do
                {
                    var request = service.Events.List(calendar.Id!);
                    request.TimeMin = from;
                    request.TimeMax = to;
                    // Expands recurring events into individual occurrences, so each occurrence in
                    // the window arrives as its own event.
                    request.SingleEvents = true;
                    request.PageToken = pageToken;
                    var page = await request.ExecuteAsync().ConfigureAwait(false);
                    events.AddRange((page.Items ?? []).Select(ToCalendarEvent));
                    pageToken = page.NextPageToken;
                }
                while (pageToken != null);

                // The colour of the calendar's colour id, else its own background colour.
                var color = calendar.ColorId != null && colors.TryGetValue(calendar.ColorId, out var definition) && definition.Background != null
                    ? definition.Background
                    : calendar.BackgroundColor;
                // Colour choice: a colour id with a background in the colour map wins. Otherwise
                // the calendar's own background colour is used. If both are missing or empty, the
                // fixed RGB 84, 114, 191 is used. Example: a colour id that is absent from the map
                // falls through to BackgroundColor.
                groups.Add(new CalendarEventGroup
                {
                    Id = calendar.Id!,
                    Title = calendar.Summary ?? calendar.Id!,
                    Color = string.IsNullOrEmpty(color) ? ColorHelper.RgbValuesToColor(84, 114, 191) : ColorHelper.ToArgb(color),
                    CalendarEvents = events.ToArray()
                });
            }
            return groups.ToArray();
        }

        /// <summary>
        /// An event counts as all day when its start carries a date rather than a date-time. A
        /// timed event's time is moved to the local offset. An all-day date is parsed to midnight
        /// of Unspecified kind, which the DateTimeOffset constructor treats as local. A start or
        /// end with neither value throws FormatException, and a missing event id becomes an empty
        /// string.
        /// </summary>
        private static CalendarEvent ToCalendarEvent(Event item) => new()
        {
            Id = item.Id ?? "",
            Summary = item.Summary,
            Location = item.Location,
            Description = item.Description,
            IsAllDay = item.Start?.Date != null,
            StartTime = ToLocal(item.Start),
            EndTime = ToLocal(item.End)
        };

        /// <summary>A timed event's time in local time; an all-day event's date at local midnight.</summary>
        private static DateTimeOffset ToLocal(EventDateTime? time) =>
            time?.DateTime?.ToLocalTime() ?? new DateTimeOffset(DateTime.Parse(time?.Date ?? throw new FormatException("An event without a start or end.")));
    }

    /// <summary>One calendar's events.</summary>
    public class CalendarEventGroup
    {
        public string Id { get; set; } = "";
        public string Title { get; set; } = "";
        public int Color { get; set; }
        public CalendarEvent[] CalendarEvents { get; set; } = [];
    }

    public class CalendarEvent
    {
        public string Id { get; set; } = "";
        public string? Summary { get; set; }
        public string? Location { get; set; }
        public string? Description { get; set; }
        public bool IsAllDay { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
    }
}
