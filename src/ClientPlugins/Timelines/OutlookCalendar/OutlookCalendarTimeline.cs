/*
 * A Timeline subclass that keeps its calendar selection and category flag in the base Properties
 * dictionary under string keys.
 */
namespace ClientPlugins.Timelines.OutlookCalendar;

using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

public class OutlookCalendarTimeline : Timeline
{
    public List<OutlookCalendar> OutlookCalendars
    {
        // When no list is stored, a new empty list is written through the setter and returned, so
        // items added to it are kept in Properties.
        get => GetPropertyValueOrDefault<List<OutlookCalendar>>("Calendars") ?? (OutlookCalendars = new List<OutlookCalendar>());
        set => Properties["Calendars"] = value;
    }

    public bool UseCategories
    {
        // A missing flag is written back as false before it is returned, so the key exists after
        // the first read.
        get => GetPropertyValueOrDefault<bool?>("UseCategories") ?? (UseCategories = false);
        set => Properties["UseCategories"] = value;
    }

    public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        : base(timelineType, typeName, genericTypeName, getDefaultDisplayName) 
    { }
}
