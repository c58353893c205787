/*
 * Lazily yields Outlook calendar activities for a timeline one day at a time, newest day first
 * and, within a day, latest end time first. Each day's bounds come from its date number and the
 * day start shift, and OutlookCalendarImporter loads that day's events into groups and activities
 * created by the entity factory.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Plugins;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string? query, DefaultNodeBehavior defaultNodeBehavior)
        {
            // The cast throws InvalidCastException if the timeline is not an
            // OutlookCalendarTimeline.
            var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

            // Read once, when enumeration begins, so every day in this pass uses the same shift.
            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

            // Walks backwards, so startDate 5 and endDate 7 query dates 7, 6 and 5, one importer
            // call each; startDate greater than endDate yields nothing.
            for (var currentDate = endDate; currentDate >= startDate;
                 currentDate -= 1)
            {
                var events = OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars,
                    outlookCalendarTimeline.UseCategories, () => timelineEntityFactory.Create<Group>(outlookCalendarTimeline), () => timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                    currentDate.AsStartDateTime(dayStartShift),
                    currentDate.AsEndDateTime(dayStartShift), dayStartShift);
                // Sorting only within a day keeps the overall sequence newest first because the
                // days themselves go from newest to oldest.
                foreach (var activity in events.OrderByDescending(a => a.EndTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
