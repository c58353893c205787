// Stand-in of the Google.Apis.Calendar.v3 client library, which no registry serves: the Google Calendar
// API v3 requests that the calendar part uses (calendar list, colours, events), on the served Google.Apis
// base client, which does the HTTP, authorization, paging parameters and JSON.
using System;
using System.Collections.Generic;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(initializer)
        {
            CalendarList = new CalendarListResource(this);
            Colors = new ColorsResource(this);
            Events = new EventsResource(this);
        }

        public static class Scope
        {
            /// <summary>
            /// Only the read-only scope is defined here; the library's Scope class also holds the
            /// other Calendar API scopes.
            /// </summary>
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        public override string Name => "calendar";
        public override string BaseUri => BaseUriOverride ?? "https://www.googleapis.com/calendar/v3/";
        public override string BasePath => "calendar/v3/";
        public override string BatchUri => "https://www.googleapis.com/batch/calendar/v3";
        public override string BatchPath => "batch/calendar/v3";
        public override IList<string> Features => Array.Empty<string>();

        public CalendarListResource CalendarList { get; }
        public ColorsResource Colors { get; }
        public EventsResource Events { get; }
    }

    public abstract class CalendarRequest<TResponse>(IClientService service, string methodName, string restPath)
        : Google.Apis.Requests.ClientServiceRequest<TResponse>(service)
    {
        public override string MethodName => methodName;
        public override string RestPath => restPath;
        public override string HttpMethod => "GET";

        protected void AddQueryParameter(string name) =>
            RequestParameters.Add(name, new Google.Apis.Discovery.Parameter { Name = name, IsRequired = false, ParameterType = "query" });
    }

    public class CalendarListResource(IClientService service)
    {
        public ListRequest List() => new(service);

        /// <summary>
        /// This stub's request takes only pageToken, while the library's list request also offers
        /// parameters such as maxResults, showHidden and showDeleted.
        /// </summary>
        public class ListRequest : CalendarRequest<Data.CalendarList>
        {
            public ListRequest(IClientService service) : base(service, "list", "users/me/calendarList") => InitParameters();

            [Google.Apis.Util.RequestParameter("pageToken", Google.Apis.Util.RequestParameterType.Query)]
            public string? PageToken { get; set; }

            protected override void InitParameters()
            {
                base.InitParameters();
                AddQueryParameter("pageToken");
            }
        }
    }

    public class ColorsResource(IClientService service)
    {
        public GetRequest Get() => new(service);

        public class GetRequest(IClientService service) : CalendarRequest<Data.Colors>(service, "get", "colors");
    }

    public class EventsResource(IClientService service)
    {
        public ListRequest List(string calendarId) => new(service, calendarId);

        /// <summary>
        /// This stub offers only the window, singleEvents and pageToken, while the library's events
        /// list request also takes maxResults, orderBy, q, showDeleted and timeZone, among others.
        /// </summary>
        public class ListRequest : CalendarRequest<Data.Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service, "list", "calendars/{calendarId}/events")
            {
                CalendarId = calendarId;
                InitParameters();
            }

            [Google.Apis.Util.RequestParameter("calendarId", Google.Apis.Util.RequestParameterType.Path)]
            public string CalendarId { get; }

            /// <summary>Events that end after this time.</summary>
            public DateTimeOffset? TimeMin { get; set; }

            /// <summary>Events that start before this time.</summary>
            public DateTimeOffset? TimeMax { get; set; }

            [Google.Apis.Util.RequestParameter("timeMin", Google.Apis.Util.RequestParameterType.Query)]
            public string? TimeMinRaw => TimeMin?.ToString("yyyy-MM-dd'T'HH:mm:sszzz");

            [Google.Apis.Util.RequestParameter("timeMax", Google.Apis.Util.RequestParameterType.Query)]
            public string? TimeMaxRaw => TimeMax?.ToString("yyyy-MM-dd'T'HH:mm:sszzz");

            /// <summary>Recurring events as their single occurrences.</summary>
            [Google.Apis.Util.RequestParameter("singleEvents", Google.Apis.Util.RequestParameterType.Query)]
            public bool? SingleEvents { get; set; }

            [Google.Apis.Util.RequestParameter("pageToken", Google.Apis.Util.RequestParameterType.Query)]
            public string? PageToken { get; set; }

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("calendarId", new Google.Apis.Discovery.Parameter { Name = "calendarId", IsRequired = true, ParameterType = "path" });
                foreach (var name in new[] { "timeMin", "timeMax", "singleEvents", "pageToken" })
                    AddQueryParameter(name);
            }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    /// <summary>
    /// The data classes here map only the listed JSON fields, and Newtonsoft drops the rest. The
    /// library's classes carry many more properties, such as the event colours next to the calendar
    /// colours in Colors.
    /// </summary>
    public class CalendarList
    {
        [JsonProperty("items")]
        public IList<CalendarListEntry>? Items { get; set; }

        [JsonProperty("nextPageToken")]
        public string? NextPageToken { get; set; }
    }

    public class CalendarListEntry
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("summary")]
        public string? Summary { get; set; }

        [JsonProperty("description")]
        public string? Description { get; set; }

        /// <summary>"#rrggbb".</summary>
        [JsonProperty("backgroundColor")]
        public string? BackgroundColor { get; set; }

        [JsonProperty("colorId")]
        public string? ColorId { get; set; }
    }

    public class ColorDefinition
    {
        [JsonProperty("background")]
        public string? Background { get; set; }
    }

    public class Colors
    {
        /// <summary>The calendar colours by colour id.</summary>
        [JsonProperty("calendar")]
        public IDictionary<string, ColorDefinition>? Calendar { get; set; }
    }

    public class Events
    {
        [JsonProperty("items")]
        public IList<Event>? Items { get; set; }

        [JsonProperty("nextPageToken")]
        public string? NextPageToken { get; set; }
    }

    public class Event
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("summary")]
        public string? Summary { get; set; }

        [JsonProperty("location")]
        public string? Location { get; set; }

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("start")]
        public EventDateTime? Start { get; set; }

        [JsonProperty("end")]
        public EventDateTime? End { get; set; }
    }

    /// <summary>An all-day event's date ("yyyy-mm-dd"), or a timed event's time.</summary>
    public class EventDateTime
    {
        [JsonProperty("date")]
        public string? Date { get; set; }

        [JsonProperty("dateTime")]
        public DateTimeOffset? DateTime { get; set; }
    }
}
