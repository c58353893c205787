/*
 * Loads Exchange calendar activities for the day view on a queued work item, one timeline after
 * another, and reports the outcome through a callback. BeginLoad returns at once. The queued work
 * fetches each timeline's events for the whole span through the activity fetcher's shared
 * GetEvents and wraps them in a result with no folders. The callback gets either the filled
 * dictionary and a null exception, or null and the first exception thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Helpers;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _iIpe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials,
            Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _iIpe = iIpe;
            _globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(delegate
            {
                try
                {
                    // Each key starts with a null result that the loop overwrites. A partly filled
                    // dictionary is never reported, because on any exception the catch sends null
                    // instead.
                    var timelinesWithActivities = timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null);

                    // The timestamp values in the input dictionary are not read; every timeline is
                    // fetched again for the full range.
                    foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                    {
                        var activities = new List<Activity>();

                        // The day start setting is passed along as in the activity fetcher.
                        activities.AddRange(ExchangeCalendarActivityFetcher.GetEvents(timeline, fromLocalTime, toLocalTime, _timelineEntityFactory,
                            _credentials, _office365CalenderService, _iIpe, _globalAppSettings));

                        timelinesWithActivities[timeline] = new DayViewLoadResult(activities.ToArray(), new Folder[0], null);
                    }

                    onLoadComplete(timelinesWithActivities, null);
                }
                catch (Exception e)
                {
                    // A single failing timeline discards the results already loaded for the
                    // others. The callback runs inside the queued work, not on the caller's
                    // thread.
                    onLoadComplete(null, e);
                }
            });
        }
    }
}
