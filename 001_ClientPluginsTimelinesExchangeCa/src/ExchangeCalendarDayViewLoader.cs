using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Themes;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Helpers;
using Finkit.ManicTime.Plugins.SearchQueries;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Apps;
using Finkit.ManicTime.Shared.DataAccess;
using Finkit.ManicTime.Shared.Entities.Roles;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.ManicTimeGrammar.v20.Days;
using Finkit.ManicTime.Shared.ManicTimeGrammar.v20.Items;
using Finkit.ManicTime.Shared.Time;
using ManicTime.Office365Calendar;
using Date = Finkit.ManicTime.Shared.ManicTimeGrammar.v20.Items.Date;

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
            // Work runs on a background thread, so onLoadComplete is called from that thread, not
            // the UI thread, on both success and failure.
            ThreadHelper.QueueUserWorkItem(delegate
            {
                try
                {
                    // Every requested timeline gets a key up front, with a null result until it is
                    // loaded.
                    var timelinesWithActivities = timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null);

                    foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                    {
                        var activities = new List<Activity>();

                        // From and to times are reduced to LocalDate, so only their dates matter
                        // here; the day start setting is passed along as in the activity fetcher.
                        foreach (var a in _office365CalenderService.GetCalendarActivities(timeline.GetPluginTimeline<ExchangeCalendarTimeline>(), new LocalDate(fromLocalTime),
                            new LocalDate(toLocalTime), _globalAppSettings.LocalDayStartTime))
                        {
                            var group = _timelineEntityFactory.Create<Group>(timeline);
                            group.Name = a.Group;
                            Activity pluginActivity = _timelineEntityFactory.Create<Activity>(timeline);
                            pluginActivity.StartTime = a.StartTime;
                            pluginActivity.EndTime = a.EndTime;
                            pluginActivity.Tag = group;
                            pluginActivity.Name = a.Activity;
                            activities.Add(pluginActivity);
                        }

                        // The result carries no folders and null for the last argument; the events
                        // are copied into an array here.
                        timelinesWithActivities[timeline] = new DayViewLoadResult(activities.ToArray(), new Folder[0], null);
                    }

                    // On success the exception argument is null and the dictionary holds one
                    // result for every timeline.
                    onLoadComplete(timelinesWithActivities, null);
                }
                catch (Exception e)
                {
                    onLoadComplete(null, e);
                }
            });
        }
    }
}
