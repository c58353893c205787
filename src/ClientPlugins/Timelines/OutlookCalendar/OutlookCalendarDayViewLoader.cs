/*
 * Loads Outlook calendar events for several timelines inside a queued delegate, so BeginLoad
 * returns before any loading is done. Each timeline is loaded over the same fromLocalTime to
 * toLocalTime range and reported through its own onLoadComplete call, whose dictionary holds just
 * that timeline. One timeline failing does not stop the others from loading.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object?> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception?> onLoadComplete)
        {
            // onLoadComplete runs from inside this delegate, not on the thread that called
            // BeginLoad.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // Per-timeline guard: the error is logged and reported for this timeline
                        // only, and the loop goes on to the next one.
                        try
                        {
                            var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;
                            // A result carries the events, an empty folder array and a null third
                            // value, and the exception argument is null on success.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => new DayViewLoadResult(OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars,
                                outlookCalendarTimeline.UseCategories, () => timelineEntityFactory.Create<Group>(outlookCalendarTimeline), () => timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                                fromLocalTime,
                                toLocalTime, globalAppSettings.GetSnapshot().GetDayStartShift()), new Folder[0], null)), null);
                        }
                        catch (Exception e)
                        {
                            ApplicationLog.WriteError(e);
                            // Failure is reported as a null result with the exception, so callers
                            // must check the exception before reading the result.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null!), e);
                        }
                    }
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);

                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null!), e);
                }
            });
        }
    }
}
