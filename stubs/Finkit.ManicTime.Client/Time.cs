// Stand-in of the host SDK's time, colour and formatting helpers, and of the day-start setting: a
// user's day may start at another time than midnight.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.AppSettings;

namespace Finkit.ManicTime.Shared
{
    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    /// <summary>How far after midnight the user's day starts.</summary>
    public readonly record struct DayStartShift(TimeSpan Shift)
    {
        public static implicit operator TimeSpan(DayStartShift shift) => shift.Shift;
    }

    public static class DateTimeHelper
    {
        /// <summary>The snapshot's day-start setting.</summary>
        public static DayStartShift GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) =>
            new(snapshot.Get<TimeSpan?>(GlobalAppSettings.DayStartTimeSettingName) ?? TimeSpan.Zero);

        /// <summary>When the day with the day number starts (DateOnly.DayNumber).</summary>
        public static DateTime AsStartDateTime(this int day, TimeSpan dayStartShift) =>
            DateOnly.FromDayNumber(day).ToDateTime(TimeOnly.MinValue) + dayStartShift;

        /// <summary>When the day with the day number ends, which is when the next one starts.</summary>
        public static DateTime AsEndDateTime(this int day, TimeSpan dayStartShift) => (day + 1).AsStartDateTime(dayStartShift);

        /// <summary>The date of the day that the time falls in.</summary>
        public static DateTime AsStartDate(this DateTime time, TimeSpan dayStartShift) => (time - dayStartShift).Date;

        /// <summary>The date of a time that is not shifted, such as an all-day event's start.</summary>
        public static DateTime FromUnshiftedDateTime(this DateTime time) => time.Date;

        /// <summary>The clock time that a time of the shifted day stands for: a day's start is its midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ColorHelper
    {
        public static int RgbValuesToColor(int red, int green, int blue) => unchecked((int)0xFF000000) | red << 16 | green << 8 | blue;

        /// <summary>The colour that "#RRGGBB" names.</summary>
        public static int ToArgb(string color) =>
            unchecked((int)0xFF000000) | int.Parse(color.TrimStart('#')[^6..], NumberStyles.HexNumber);

        public static int ToRgb(this string color) => ToArgb(color);
    }

    public static class RandomColorGenerator
    {
        /// <summary>A colour chosen from the text, the same for the same text on every run.</summary>
        public static int GetRandomColor(string seed)
        {
            var hash = seed.Aggregate(2166136261u, (h, c) => (h ^ c) * 16777619u);
            return ColorHelper.RgbValuesToColor((int)(hash & 0x7F) + 64, (int)(hash >> 8 & 0x7F) + 64, (int)(hash >> 16 & 0x7F) + 64);
        }
    }

    public static class EnumerableHelper
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T>? items) => items == null || !items.Any();

        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset time) => time.ToString("o", CultureInfo.InvariantCulture);
    }

    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action work) => ThreadPool.QueueUserWorkItem(_ => work());
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class ActivityReportActivityDisplayExtensions
    {
        public static string GetPluginDetailsDescription(this string? displayName, string? description) => description ?? "";

        public static string GetPluginTooltipDescription(this string? displayName, string? description) =>
            string.IsNullOrEmpty(description) ? displayName ?? "" : displayName + Environment.NewLine + description;
    }
}
