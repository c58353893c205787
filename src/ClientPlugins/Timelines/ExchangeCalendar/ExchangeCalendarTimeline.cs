/*
 * Holds the Exchange calendar timeline's settings as typed properties stored in the base
 * Timeline's Properties collection, each keyed by its own property name through nameof; reads go
 * through GetPropertyValueOrDefault, and writes assign under that same key.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarTimeline : Timeline
{
    /// <summary>
    /// Because the keys come from nameof, renaming any of these properties changes the key it reads
    /// and writes, so values saved under the old name would no longer be found.
    /// </summary>
    public int Color
    {
        get => GetPropertyValueOrDefault<int>(nameof(Color));
        set => Properties[nameof(Color)] = value;
    }

    public string AccessToken
    {
        get => GetPropertyValueOrDefault<string>(nameof(AccessToken));
        set => Properties[nameof(AccessToken)] = value;
    }

    public int[]? SerializedTokenCache
    {
        get => GetPropertyValueOrDefault<int[]?>(nameof(SerializedTokenCache));
        set => Properties[nameof(SerializedTokenCache)] = value;
    }

    /// <summary>
    /// Held as a string rather than a date, so any parsing or comparison is left to the code that
    /// reads it.
    /// </summary>
    public string? ValidUntilUtc
    {
        get => GetPropertyValueOrDefault<string?>(nameof(ValidUntilUtc));
        set => Properties[nameof(ValidUntilUtc)] = value;
    }

    public string? SerializedTokenCacheFormat
    {
        get => GetPropertyValueOrDefault<string>(nameof(SerializedTokenCacheFormat));
        set => Properties[nameof(SerializedTokenCacheFormat)] = value;
    }

    public string? ExchangeCalendarId
    {
        get => GetPropertyValueOrDefault<string>(nameof(ExchangeCalendarId));
        set => Properties[nameof(ExchangeCalendarId)] = value;
    }

    public string[]? SelectedCalendars
    {
        get => GetPropertyValueOrDefault<string[]?>(nameof(SelectedCalendars));
        set => Properties[nameof(SelectedCalendars)] = value;
    }

    public ExchangeCalendarTimeline(TimelineType timelineType,
        string? typeName,
        string? genericTypeName,
        Func<Timeline, string>? getDefaultDisplayName)
        : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    {
    }
}
