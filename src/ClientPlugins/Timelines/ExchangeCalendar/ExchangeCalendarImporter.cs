/*
 * Turns Exchange or Office 365 calendar items into ManicTime activities for a requested range.
 * GetEvents picks the source: if the timeline has both UserName and EmailAddress properties, it
 * uses the legacy Exchange web service; otherwise it uses the access token with the Office 365
 * service. Both fetch a range widened by one day on each side. The converters then filter that set
 * back to the range. They keep an all-day item only when its start matches the shifted start of
 * the range, and give each activity a group, display name and times. The extension methods fill a
 * group with a name, color and source id.
 */
using System.Collections.Concurrent;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using ClientPlugins.Timelines.ExchangeCalendar.Properties;
using Exchange365WS;
using Finkit.ManicTime.Client.PluginManagement;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using Office365CalendarSettings = ManicTime.Office365Calendar.Models.Office365CalendarSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup, Func<Activity> getNewActivity,
            DateTime from, DateTime to, Office365CalendarService office365CalenderService,
            Func<string, string> decryptPassword, TimeSpan dayStartShift)
        {
            // Both properties must be present for the legacy path; a timeline with only one of
            // them falls through to the access-token check.
            if (timeline.Properties.TryGetValue("UserName", out var userName))
            {
                if (timeline.Properties.TryGetValue(nameof(Office365CalendarSettings.EmailAddress), out var emailAddress))
                {
                    // The stored UserName value goes through decryptPassword before it is passed
                    // to the legacy service, and the range is widened by a day each way.
                    var legacyCalendarItems = ExchangeCalendarService.GetCalendarItems((string)emailAddress, decryptPassword((string)userName), from.AddDays(-1), to.AddDays(1));
                    return GetActivitiesLegacy(getNewActivity, getNewGroup, legacyCalendarItems.ToArray(), from, to, dayStartShift);
                }
            }

            if (timeline.AccessToken is not null)
            {
                var calendarsWithItemsTask = office365CalenderService.GetSelectedCalendarsWithItems(
                    from.AddDays(-1), to.AddDays(1), timeline).ToArrayAsync();
                // Result blocks the calling thread until all selected calendars and their items
                // have been read.
                var calendarsWithItems = calendarsWithItemsTask.Result;
                var timezoneSetting = office365CalenderService.GetTimezoneSetting(timeline).Result;
                // When no calendars are selected, every item goes into the single legacy-style
                // group and calendar names are not shown.
                return GetActivities(getNewActivity, getNewGroup, calendarsWithItems, from, to,
                    dayStartShift, timezoneSetting,
                    timeline.SelectedCalendars.IsNullOrEmpty());
            }

            // Reached when the timeline has neither complete legacy properties nor an access
            // token.
            throw new Exception("Invalid timeline");
        }

        private static Activity[] GetActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup,
            CalendarWithItems[] calendarsWithItems, DateTime from, DateTime to,
            TimeSpan dayStartShift, Office365TimeZone timezoneSetting, bool hideCalendarName)
        {
            // The mailbox time zone id must be a system time zone id, or FindSystemTimeZoneById
            // throws.
            var timezone = TimeZoneInfo.FindSystemTimeZoneById(timezoneSetting.TimeZone);

            var result = new List<Activity>();
            foreach (var calendarWithItems in calendarsWithItems)
            {
                // A new group object is made for each calendar even when names are hidden; those
                // groups then share the same name and SourceId.
                var group = hideCalendarName
                    ? getNewGroup.Invoke().FormatGroupLegacy()
                    : getNewGroup.Invoke().FormatGroup(calendarWithItems.Calendar.Name, calendarWithItems.Calendar.Color);

                var items = calendarWithItems.Items;
                for (int i = 0; i < items.Length; i++)
                {
                    var item = items[i];
                    if (item.IsAllDay)
                    {
                        // An all-day item is kept only on the day its start equals the range start
                        // shifted by dayStartShift, so it does not show on the neighbouring days
                        // of the widened fetch.
                        if (from.GetShiftedTime(dayStartShift) != item.Start.DateTime)
                        {
                            continue;
                        }
                    }

                    // The bounds passed in are shifted by dayStartShift; for all-day items the
                    // result is not used.
                    var times = CalendarItemService.GetTimes(item, timezone, from.GetShiftedTime(dayStartShift), to.GetShiftedTime(dayStartShift));
                    if (!item.IsAllDay)
                    {
                        // A null result means the timed item does not fall within the shifted
                        // range, so it is skipped.
                        if (times == null)
                        {
                            continue;
                        }
                    }

                    var activity = getNewActivity.Invoke();
                    activity.SourceId = item.Id;
                    // For example, subject "Sync", location "Room 4" and categories Red and Blue
                    // give "Sync (Room 4) [Red, Blue]"; an empty location or category list adds
                    // nothing.
                    activity.DisplayName = item.Subject + (string.IsNullOrEmpty(item.Location?.DisplayName) ? "" : " (" + item.Location.DisplayName + ")") + (item.Categories != null && item.Categories.Count > 0 ? (" [" + string.Join(", ", item.Categories) + "]") : "");
                    activity.Group = group;
                    string detailsDescription = item.Subject;
                    activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(detailsDescription);
                    activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(detailsDescription);
                    if (item.IsAllDay)
                    {
                        // An all-day activity covers the whole requested range and is marked
                        // inactive.
                        activity.StartTime = from;
                        activity.EndTime = to;
                        activity.IsActive = false;
                    }
                    else
                    {
                        activity.StartTime = times!.StartTime;
                        activity.EndTime = times!.EndTime;
                    }

                    result.Add(activity);
                }
            }

            return result.ToArray();
        }

        private static Group FormatGroupLegacy(this Group group)
        {
            group.DisplayName = Resources.CalendarGroupName;
            group.DisplayKey = group.DisplayName;
            group.Color = Office365DefaultCalendarColor.Get();
            group.SourceId = Resources.CalendarGroupName;
            return group;
        }

        private static Group FormatGroup(this Group group, string calendarName, string? color)
        {
            group.DisplayName = calendarName;
            group.DisplayKey = group.DisplayName;
            // A calendar without a color gets the default Office 365 calendar color.
            group.Color = color != null ? color.ToRgb() : Office365DefaultCalendarColor.Get();
            group.SourceId = calendarName;
            return group;
        }

        private static Activity[] GetActivitiesLegacy(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItemType[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            var result = new List<Activity>();
            // The legacy path puts every item into this one group.
            var group = getNewGroup.Invoke();
            group.DisplayName = Resources.CalendarGroupName;
            group.DisplayKey = group.DisplayName;
            group.Color = Office365DefaultCalendarColor.Get();
            group.SourceId = Resources.CalendarGroupName;
            for (int i = 0; i < calendarItems.Length; i++)
            {
                var item = calendarItems[i];
                if (item.IsAllDayEvent)
                {
                    // Compared in local time, since legacy item times are converted with
                    // ToLocalTime.
                    if (from.GetShiftedTime(dayStartShift) != item.Start.ToLocalTime())
                    {
                        continue;
                    }
                }
                else if (item.End.ToLocalTime() <= from || item.Start.ToLocalTime() >= to)
                {
                    // A timed item of the widened fetch window that lies outside [from, to] is left out.
                    continue;
                }

                var activity = getNewActivity.Invoke();
                activity.SourceId = item.ItemId.Id;
                activity.DisplayName = item.Subject +
                                       (string.IsNullOrEmpty(item.Location) ? "" : " (" + item.Location + ")") +
                                       (item.Categories == null || item.Categories.Length == 0
                                           ? ""
                                           : " [" + string.Join(", ", item.Categories) + "]");
                activity.Group = group;
                string detailsDescription = item.Subject;
                activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(detailsDescription);
                activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(detailsDescription);
                if (item.IsAllDayEvent)
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    // Times are clamped to the range: with a range of 09:00–12:00, an item from
                    // 08:30 to 10:00 becomes 09:00–10:00.
                    activity.StartTime = from > item.Start.ToLocalTime() ? from : item.Start.ToLocalTime();
                    activity.EndTime = to < item.End.ToLocalTime() ? to : item.End.ToLocalTime();
                }

                result.Add(activity);
            }

            return result.ToArray();
        }
    }
}
