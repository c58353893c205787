/*
 * Turns Google Calendar events for one timeline and date range into activities, blocking until the
 * calendar service returns its event groups. Each event group becomes one Group built by the
 * caller's createGroup, and each of its events becomes an Activity from createActivity that points
 * back to that group. Timed events are clipped to the requested window. All-day events are kept
 * only when they cover the whole window, judged by start dates under the day-start shift, and then
 * fill it as inactive activities.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarImporter
	{
		private readonly GoogleCalendarService googleCalendarService;
		private readonly GlobalAppSettings globalAppSettings;

		public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
		{
			this.googleCalendarService = googleCalendarService;
			this.globalAppSettings = globalAppSettings;
		}

		public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
		{
			// Result blocks the calling thread until the service task finishes; a failed task
			// throws here wrapped in an AggregateException.
			var events = googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result;
			return events.SelectMany(calendarEventGroup =>
			{
				var group = createGroup();
				group.DisplayName = calendarEventGroup.Title;
				// A fresh settings snapshot is read per group; the shift is used only by the
				// all-day filter below.
				var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();
				 group.DisplayKey = group.DisplayName;
				group.SourceId = calendarEventGroup.Id;
				group.Color = calendarEventGroup.Color;
				// Timed events always pass; an all-day event passes only if its unshifted start is
				// at or before the start date of from and its end at or after the start date of
				// to.
				return calendarEventGroup.CalendarEvents.Where(a => !a.IsAllDay || (a.StartTime.DateTime.FromUnshiftedDateTime() <= from.AsStartDate(dayStartShift) && a.EndTime.DateTime.FromUnshiftedDateTime() >= to.AsStartDate(dayStartShift))).Select(calendarEvent =>
				{
					var activity = createActivity();
					// Prefixing with the group's GroupId keeps equal event ids from different
					// groups apart.
					activity.SourceId = $"{group.GroupId}_{calendarEvent.Id}";
					// For example, Summary "Standup" with Location "Room 2" gives "Standup - Room
					// 2"; an empty or null location gives just "Standup".
					activity.DisplayName = calendarEvent.Summary + (string.IsNullOrEmpty(calendarEvent.Location) ? "" : " - " + calendarEvent.Location);
					activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(calendarEvent.Description);
					activity.Group = group;
					activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(calendarEvent.Description);
					if (calendarEvent.IsAllDay)
					{
						activity.StartTime = from;
						activity.EndTime = to;
						activity.IsActive = false;
						return activity;
					}
					// Clamps to the window: from 09:00, to 12:00 and an event of 08:30–10:00 give
					// 09:00–10:00.
					activity.StartTime = (from > calendarEvent.StartTime.DateTime ? from : calendarEvent.StartTime.DateTime);
					activity.EndTime = (to < calendarEvent.EndTime.DateTime ? to : calendarEvent.EndTime.DateTime);
					return activity;
				});
			}).ToArray();
		}
	}
}
