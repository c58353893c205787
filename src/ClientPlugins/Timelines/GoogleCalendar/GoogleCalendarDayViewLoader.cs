/*
 * Loads Google Calendar events for a day view on a background work item and reports each timeline
 * through the callback on its own, so a failure on one timeline is reported for it alone and the
 * loop moves on.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // Returns at once; onLoadComplete runs on the worker thread, normally once per
            // timeline.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var googleCalendarTimeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            // A one-entry dictionary per callback lets the caller show timelines
                            // as they finish; results carry no folders. If the callback itself
                            // throws, the catch below calls it again with that error.
                            onLoadComplete(new[] { googleCalendarTimeline }.ToDictionary(a => a, a =>
                            {
                                var googleCalendarEvents = googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)a).TimelineKey, () => timelineEntityFactory.Create<Group>(googleCalendarTimeline), () => timelineEntityFactory.Create<Activity>(googleCalendarTimeline), ((GoogleCalendarTimeline)a).CalendarsToShow, fromLocalTime, toLocalTime);

                                return new DayViewLoadResult(googleCalendarEvents, new Folder[0], null);
                            }), null);
                        }
                        catch (Exception ee)
                        {
                            onLoadComplete(new[] { googleCalendarTimeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), ee);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Reached when code outside the per-timeline try fails, such as a throwing
                    // callback in the inner catch; every timeline, even ones already reported,
                    // then gets a null result and this error.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                }
            });
        }
    }
}
