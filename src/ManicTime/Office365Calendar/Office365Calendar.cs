using System;
using System.Collections.Generic;
using Finkit.ManicTime.Shared.Helpers;
using Newtonsoft.Json;

namespace ManicTime.Office365Calendar
{
    public class Office365Calendar
    {
        public string Id { get; set; } = "";

        public string Name { get; set; } = "";

        private string? color;

        /// <summary>"#RRGGBB", or null when the calendar has the automatic colour (Graph gives it as empty).</summary>
        [JsonProperty("hexColor")]
        public string? Color
        {
            get => color;
            set => color = string.IsNullOrEmpty(value) ? null : value;
        }

        [JsonProperty("isDefaultCalendar")]
        public bool IsDefault { get; set; }
    }

    public class CalendarItem
    {
        public string Id { get; set; } = "";
        public string? Subject { get; set; }
        public CalendarItemLocation? Location { get; set; }
        public List<string>? Categories { get; set; }
        public bool IsAllDay { get; set; }
        public CalendarItemTime Start { get; set; } = new();
        public CalendarItemTime End { get; set; } = new();
    }

    public class CalendarItemLocation
    {
        public string? DisplayName { get; set; }
    }

    /// <summary>A wall-clock time in the named time zone.</summary>
    public class CalendarItemTime
    {
        public DateTime DateTime { get; set; }
        public string? TimeZone { get; set; }
    }

    public record CalendarWithItems(Office365Calendar Calendar, CalendarItem[] Items);

    public class Office365TimeZone
    {
        /// <summary>The mailbox's time zone id.</summary>
        public string TimeZone { get; set; } = "";
    }

    public record CalendarItemTimes(DateTime StartTime, DateTime EndTime);

    public static class CalendarItemService
    {
        /// <summary>
        /// The item's start and end in local time, clipped to from and to; null when the item lies
        /// outside them. An item's time is in its own time zone, or in the mailbox's when it names none.
        /// </summary>
        public static CalendarItemTimes? GetTimes(CalendarItem item, TimeZoneInfo timezone, DateTime from, DateTime to)
        {
            var start = ToLocal(item.Start, timezone);
            var end = ToLocal(item.End, timezone);
            if (start >= to || end <= from)
                return null;
            return new CalendarItemTimes(start < from ? from : start, end > to ? to : end);
        }

        private static DateTime ToLocal(CalendarItemTime time, TimeZoneInfo mailboxZone) =>
            TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time.DateTime, DateTimeKind.Unspecified),
                string.IsNullOrEmpty(time.TimeZone) ? mailboxZone : TimeZoneInfo.FindSystemTimeZoneById(time.TimeZone), TimeZoneInfo.Local);
    }

    public static class Office365DefaultCalendarColor
    {
        /// <summary>The colour of a calendar that has none of its own.</summary>
        public static int Get() => ColorHelper.RgbValuesToColor(84, 114, 191);
    }
}

namespace ManicTime.Office365Calendar.Models
{
    /// <summary>The settings of a calendar timeline, as its property names.</summary>
    public class Office365CalendarSettings
    {
        public string? EmailAddress { get; set; }
    }
}
