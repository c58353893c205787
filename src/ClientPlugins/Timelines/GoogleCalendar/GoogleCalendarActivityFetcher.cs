/*
 * Supplies Google Calendar events as activities for a timeline, newest first, fetching one day at
 * a time with day bounds shifted by the configured day start and ordering each day's events by
 * descending end time.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;
        private readonly GlobalAppSettings globalAppSettings;

        public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Lazy iterator: settings and importer are read only as the caller enumerates. Days run
        /// endDate down to startDate inclusive, so 5 to 7 queries days 7, 6, 5; startDate above
        /// endDate yields nothing.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            DayStartShift dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

            for (var day = endDate; day >= startDate; day--)
            {
                // The timeline must be a GoogleCalendarTimeline or the cast throws; the factories
                // let the importer create entities tied to it.
                var googleCalendarEvents = googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)timeline).TimelineKey, () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline), ((GoogleCalendarTimeline)timeline).CalendarsToShow, day.AsStartDateTime(dayStartShift), day.AsEndDateTime(dayStartShift));

                foreach (var item in googleCalendarEvents.OrderByDescending(a => a.EndTime))
                {
                    yield return item;
                }
            }
        }
    }
}
