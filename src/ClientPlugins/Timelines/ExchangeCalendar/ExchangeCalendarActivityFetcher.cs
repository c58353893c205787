/*
 * Fetches calendar activities for a timeline by splitting a range of day numbers into single days
 * and asking the Exchange calendar importer for each day. Enumerate walks the days lazily and
 * delegates to the static GetEvents, which the day view loader also calls directly with any time
 * span. GetEvents copies the timeline's stored token into the shared credentials object when one
 * is saved. It then passes the importer factories for groups and activities bound to the timeline,
 * the calendar service, a decrypt function and the day start time.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Helpers;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _iIpe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials,
            Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _iIpe = iIpe;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Lazy iterator: nothing is fetched until the caller enumerates. A failure on a later day
        /// surfaces only when that day is reached, after earlier days have already been yielded. An
        /// endDate below startDate yields nothing.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            // Dates arrive as day numbers; each day is imported on its own, from the configured
            // local day start time, so the importer can decide which day an event belongs to.
            for (var day = startDate; day <= endDate; day++)
            {
                foreach (var activity in GetEvents(timeline, day.AsStartDateTime(_globalAppSettings.LocalDayStartTime),
                    day.AsEndDateTime(_globalAppSettings.LocalDayStartTime), _timelineEntityFactory, _credentials, _office365CalenderService, _iIpe, _globalAppSettings))
                    yield return activity;
            }
        }

        /// <summary>
        /// The importer's activities for the timeline between from and to, with the credentials
        /// that the timeline saved loaded before the token is checked.
        /// </summary>
        internal static Activity[] GetEvents(Timeline timeline, DateTime from, DateTime to, ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            var exchangeTimeline = timeline.GetPluginTimeline<ExchangeCalendarTimeline>();
            // Without a saved token the shared credentials object is left as it was, so the
            // importer works with whatever an earlier call set.
            if (exchangeTimeline.AccessToken != null)
                credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
            // Factories are passed instead of entities so the importer can create as many groups
            // and activities as it needs, each tied to this timeline.
            return ExchangeCalendarImporter.GetEvents(exchangeTimeline, () => timelineEntityFactory.Create<Group>(timeline),
                () => timelineEntityFactory.Create<Activity>(timeline), from, to, office365CalenderService, iIpe.Decrypt, globalAppSettings.LocalDayStartTime);
        }
    }
}
