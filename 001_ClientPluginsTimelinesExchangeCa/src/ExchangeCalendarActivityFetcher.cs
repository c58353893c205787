using System.Collections;
using System.Collections.Generic;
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
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.ManicTimeGrammar.v20.Days;
using Finkit.ManicTime.Shared.ManicTimeGrammar.v20.Items;
using Finkit.ManicTime.Shared.Time;
using ManicTime.Office365Calendar;
using Date = Finkit.ManicTime.Shared.ManicTimeGrammar.v20.Items.Date;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Turns calendar events for one timeline into timeline activities for a date range query; the
    /// query text and node behavior arguments do not change the result.
    /// </summary>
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

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            // Dates arrive as ints and are wrapped as LocalDate; the configured local day start
            // time is passed along so the service can decide which calendar day an event belongs
            // to.
            foreach (var activity in _office365CalenderService.GetCalendarActivities(timeline.GetPluginTimeline<ExchangeCalendarTimeline>(), new LocalDate(startDate), new LocalDate(endDate),
                _globalAppSettings.LocalDayStartTime))
            {
                // A new Group is created for every event, so two events with the same group name
                // still get separate Group objects.
                var group = _timelineEntityFactory.Create<Group>(timeline);
                group.Name = activity.Group;
                Activity pluginActivity = _timelineEntityFactory.Create<Activity>(timeline);
                pluginActivity.StartTime = activity.StartTime;
                pluginActivity.EndTime = activity.EndTime;
                // The group goes in Tag, not in a separate field, so whatever reads this activity
                // must take the group from Tag.
                pluginActivity.Tag = group;
                pluginActivity.Name = activity.Activity;

                // Yield keeps this lazy: the calendar service is not queried until the caller
                // enumerates, and a failure surfaces during enumeration rather than at the call.
                yield return pluginActivity;
            }
        }
    }
}
