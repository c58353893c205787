/*
 * Reads appointments from Outlook through late-bound COM calls and turns them into activities with
 * groups, and lists the calendar folders a user can choose from. OutlookGroups holds one group per
 * Outlook category plus a single default group, which GetEvents replaces with each calendar's own
 * group as it moves through the calendars, so activities whose category matches nothing land in
 * the current calendar's group. GetEvents attaches to Outlook, builds the category groups, then
 * for each calendar narrows the items by date, walks them with a cursor, re-checks each
 * appointment and clips it to the requested window. Folders, item collections and appointments are
 * released as each is finished with, and the application object in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Logging;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookGroups : List<Group>
{
	/// <summary>
	/// The default group is also an element of the list itself; the field only tracks which element
	/// it is, so it can be swapped out later.
	/// </summary>
	private Group defaultGroup;

	public Group DefaultGroup => defaultGroup;

	/// <summary>
	/// Removing the old default before adding the new one keeps at most one calendar group in the
	/// list. On the first call the field is null, so Contains(null) is false and nothing is
	/// removed.
	/// </summary>
	public void SetDefaultGroup(Group defaultGroup)
	{
		if (Contains(this.defaultGroup))
		{
			Remove(this.defaultGroup);
		}
		this.defaultGroup = defaultGroup;
		Add(this.defaultGroup);
	}

	/// <summary>
	/// Maps an Outlook category colour index from 0 to 25 to a packed RGB colour. Any other index
	/// throws ArgumentOutOfRangeException, and GetEvents does not catch it, so it ends the whole
	/// import.
	/// </summary>
	public static int MapOutlookColorToColor(int outlookColor)
	{
		switch (outlookColor)
		{
		case 0:
			return ColorHelper.RgbValuesToColor(1, 104, 154);
		case 1:
			return ColorHelper.RgbValuesToColor(131, 191, 58);
		case 2:
			return ColorHelper.RgbValuesToColor(237, 125, 65);
		case 3:
			return ColorHelper.RgbValuesToColor(240, 166, 58);
		case 4:
			return ColorHelper.RgbValuesToColor(223, 101, 183);
		case 5:
			return ColorHelper.RgbValuesToColor(140, 98, 237);
		case 6:
			return ColorHelper.RgbValuesToColor(191, 97, 45);
		case 7:
			return ColorHelper.RgbValuesToColor(155, 104, 177);
		case 8:
			return ColorHelper.RgbValuesToColor(68, 133, 193);
		case 9:
			return ColorHelper.RgbValuesToColor(62, 209, 183);
		case 10:
			return ColorHelper.RgbValuesToColor(138, 204, 74);
		case 11:
			return ColorHelper.RgbValuesToColor(138, 223, 191);
		case 12:
			return ColorHelper.RgbValuesToColor(255, 196, 107);
		case 13:
			return ColorHelper.RgbValuesToColor(40, 40, 40);
		case 14:
			return ColorHelper.RgbValuesToColor(41, 41, 41);
		case 15:
			return ColorHelper.RgbValuesToColor(42, 42, 42);
		case 16:
			return ColorHelper.RgbValuesToColor(252, 255, 178);
		case 17:
			return ColorHelper.RgbValuesToColor(161, 202, 255);
		case 18:
			return ColorHelper.RgbValuesToColor(198, 235, 171);
		case 19:
			return ColorHelper.RgbValuesToColor(1, 179, 112);
		case 20:
			return ColorHelper.RgbValuesToColor(137, 160, 255);
		case 21:
			return ColorHelper.RgbValuesToColor(55, 56, 57);
		case 22:
			return ColorHelper.RgbValuesToColor(250, 173, 97);
		case 23:
			return ColorHelper.RgbValuesToColor(255, 246, 154);
		case 24:
			return ColorHelper.RgbValuesToColor(107, 243, 137);
		case 25:
			return ColorHelper.RgbValuesToColor(209, 83, 137);
		default:
			throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Requires SetDefaultGroup to have been called first. A null or empty category string, or a
	/// first category that matches no group, falls back to the default group.
	/// </summary>
	public Group GetGroup(string categories)
	{
		if (DefaultGroup == null)
		{
			throw new Exception("Outlook Calendar - no default group.");
		}
		if (string.IsNullOrEmpty(categories))
		{
			return DefaultGroup;
		}
		// Only the first category counts: "Work, Travel" gives "Work", and "Travel" is ignored.
		string groupDisplayName = categories.Split(new char[1] { ',' }, StringSplitOptions.TrimEntries).First().Trim();
		// The match is exact and case-sensitive against the display names taken from the Outlook
		// category list.
		Group group = this.FirstOrDefault((Group g) => g.DisplayName == groupDisplayName);
		if (group == null)
		{
			return DefaultGroup;
		}
		return group;
	}
}
public static class OutlookCalendarImporter
{
	private const int OutlookFolderCalendar = 9;

	/// <summary>
	/// Returns activities only for appointments that overlap the from–to window. When useCategories
	/// is false, activities are grouped by subject per calendar. getNewGroup and getNewActivity are
	/// factories called once per created object.
	/// </summary>
	public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
	{
		object activeObject = null;
		try
		{
			try
			{
				try
				{
					activeObject = MarshalEx.GetActiveObject("Outlook.Application");
				}
				catch (FileNotFoundException ex)
				{
					// A FileNotFoundException carrying this code in its message is logged and the
					// attach is tried once more. Any other FileNotFoundException is rethrown.
					if (!ex.Message.Contains("0xF205030E"))
					{
						throw;
					}
					ApplicationLog.WriteError(ex);
					activeObject = MarshalEx.GetActiveObject("Outlook.Application");
				}
			}
			catch (COMException ex)
			{
				// This handler covers both attach attempts. When attaching fails with a
				// COMException, a new Outlook instance is started instead.
				ApplicationLog.WriteError(ex);
				activeObject = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
			}
			object session = activeObject.GetType().InvokeMember("Session", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, activeObject, Array.Empty<object>());
			List<Activity> activities = new List<Activity>();
			OutlookGroups outlookGroups = new OutlookGroups();
			object outlookNamespace = activeObject.GetType().InvokeMember("GetNamespace", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod, null, activeObject, new object[1] { "MAPI" });
			try
			{
				// Each Outlook category becomes a group whose display name, display key and source
				// id are the category name. A COMException here is swallowed, so the import goes
				// on with no category groups, and GetGroup then returns only calendar defaults.
				IEnumerable categories = (IEnumerable)outlookNamespace.GetType().InvokeMember("Categories", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, outlookNamespace, Array.Empty<object>());
				foreach (object category in categories)
				{
					Group group = getNewGroup();
					group.DisplayName = category.GetType().InvokeMember("Name", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, category, Array.Empty<object>()).ToString();
					group.DisplayKey = group.DisplayName;
					group.Color = OutlookGroups.MapOutlookColorToColor((int)category.GetType().InvokeMember("Color", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, category, Array.Empty<object>()));
					group.SourceId = group.DisplayName;
					outlookGroups.Add(group);
				}
				Marshal.ReleaseComObject(categories);
			}
			catch (COMException)
			{
			}
			// The filter uses only the date part of from and to, so the preselection is coarse.
			// The loop below re-checks the exact times.
			string filter = "[Start] < '" + to.ToString("yyyy-MM-dd") + "' AND [end] > '" + from.ToString("yyyy-MM-dd") + "'  ";
			foreach (OutlookCalendar outlookCalendar in outlookCalendars)
			{
				// A calendar with a null id means the default calendar folder. Any other id is
				// resolved through the session's GetFolderFromID.
				object folder = ((outlookCalendar.OutlookCalendarId == null) ? outlookNamespace.GetType().InvokeMember("GetDefaultFolder", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod, null, outlookNamespace, new object[1] { OutlookFolderCalendar }) : session.GetType().InvokeMember("GetFolderFromID", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod, null, session, new object[1] { outlookCalendar.OutlookCalendarId }));
				object items = folder.GetType().InvokeMember("Items", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod, null, folder, null);
				Group calendarGroup = getNewGroup();
				calendarGroup.Color = outlookCalendar.Color;
				calendarGroup.DisplayName = outlookCalendar.Name;
				calendarGroup.DisplayKey = calendarGroup.DisplayName;
				calendarGroup.SourceId = outlookCalendar.OutlookCalendarId;
				// From here on, uncategorised appointments of this calendar fall into this
				// calendar's group.
				outlookGroups.SetDefaultGroup(calendarGroup);
				items.GetType().InvokeMember(StringLookup.GetString(16111), BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod, null, items, new object[2] { StringLookup.GetString(16096), false });
				// Recurrence expansion is switched on after the sort, and before Restrict, so the
				// filtered collection holds individual occurrences.
				items.GetType().InvokeMember("IncludeRecurrences", BindingFlags.OptionalParamBinding | BindingFlags.SetProperty, null, items, new object[1] { true });
				object foundItems = items.GetType().InvokeMember("Restrict", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod, null, items, new object[1] { filter });
				// Items are read with a first/next cursor over the restricted collection. A null
				// result means the collection is empty and the loop is skipped.
				object appointment = foundItems.GetType().InvokeMember(StringLookup.GetString(16024), BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod, null, foundItems, null);
				// Subject groups are recreated for each calendar, so the same subject in two
				// calendars yields two separate group objects.
				Dictionary<string, Group> subjectGroups = new Dictionary<string, Group>();
				while (appointment != null)
				{
					DateTime start = (DateTime)appointment.GetType().InvokeMember("Start", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, appointment, null);
					DateTime end = (DateTime)appointment.GetType().InvokeMember("End", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, appointment, null);
					bool allDayEvent = (bool)appointment.GetType().InvokeMember("AllDayEvent", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, appointment, null);
					// A timed appointment must overlap the window and have a positive length. An
					// all-day one is kept only if its unshifted start is on or before the
					// day-shifted start of from.
					if ((!allDayEvent && start <= to && end >= from && start < end) || (allDayEvent && DateTimeHelper.FromUnshiftedDateTime(start) <= from.AsStartDate(dayStartShift)))
					{
						string subject = appointment.GetType().InvokeMember("Subject", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, appointment, null).ToString();
						string location = appointment.GetType().InvokeMember(StringLookup.GetString(15959), BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, appointment, null).ToString();
						string organizer = appointment.GetType().InvokeMember("Organizer", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, appointment, null).ToString();
						string globalAppointmentId = appointment.GetType().InvokeMember("GlobalAppointmentID", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, appointment, null).ToString();
						string body = appointment.GetType().InvokeMember("Body", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, appointment, null).ToString();
						Activity activity = getNewActivity();
						activity.SourceId = globalAppointmentId;
						// Example: subject "Standup" with organizer "Team" gives "Standup [Team]".
						// An empty organizer adds nothing.
						activity.DisplayName = subject + ((!string.IsNullOrEmpty(organizer)) ? (" [" + organizer + "]") : "");
						string appointmentCategories = appointment.GetType().InvokeMember("Categories", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, appointment, null).ToString();
						if (useCategories)
						{
							activity.Group = outlookGroups.GetGroup(appointmentCategories);
						}
						else
						{
							string groupName = subject;
							// The key is lower-cased, so "Standup" and "standup" share one group,
							// which keeps the casing of the subject seen first. Its colour comes
							// from RandomColorGenerator, which is given the subject name.
							if (!subjectGroups.ContainsKey(groupName.ToLower()))
							{
								Group subjectGroup = getNewGroup();
								subjectGroup.DisplayName = groupName;
								subjectGroup.DisplayKey = subjectGroup.DisplayName;
								subjectGroup.Color = RandomColorGenerator.GetRandomColor(groupName);
								subjectGroup.SourceId = groupName;
								subjectGroups.Add(groupName.ToLower(), subjectGroup);
							}
							activity.Group = subjectGroups[groupName.ToLower()];
						}
						string description;
						// Location gets a "Where: " prefix and comes before the body on a new
						// line. If both are empty, the description is an empty string.
						if (!string.IsNullOrEmpty(location) || !string.IsNullOrEmpty(body))
						{
							if (!string.IsNullOrEmpty(location))
							{
								if (!string.IsNullOrEmpty(body))
								{
									description = "Where: " + location + Environment.NewLine + body;
								}
								else
								{
									description = "Where: " + location;
								}
							}
							else
							{
								description = body;
							}
						}
						else
						{
							description = "";
						}
						activity.TooltipDescription = description;
						// The details and tooltip texts are both built from the display name and
						// the assembled description.
						activity.DetailsDescription = ActivityReportActivityDisplayExtensions.GetPluginDetailsDescription(activity.DisplayName, description);
						activity.TooltipDescription = ActivityReportActivityDisplayExtensions.GetPluginTooltipDescription(activity.DisplayName, description);
						if (allDayEvent)
						{
							// All-day events span the whole requested window and are marked
							// inactive.
							activity.StartTime = from;
							activity.EndTime = to;
							activity.IsActive = false;
						}
						else
						{
							// Timed events are clipped to the window: an appointment from 8:00 to
							// 10:00, read for 9:00 to 17:00, gives 9:00 to 10:00.
							activity.StartTime = ((from > start) ? from : start);
							activity.EndTime = ((to < end) ? to : end);
						}
						activities.Add(activity);
					}
					// Each appointment is released before the cursor moves on, so only one is held
					// at a time.
					Marshal.ReleaseComObject(appointment);
					appointment = foundItems.GetType().InvokeMember("GetNext", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod, null, foundItems, null);
				}
				Marshal.ReleaseComObject(foundItems);
				Marshal.ReleaseComObject(items);
				Marshal.ReleaseComObject(folder);
			}
			Marshal.ReleaseComObject(outlookNamespace);
			Marshal.ReleaseComObject(session);
			return activities.ToArray();
		}
		finally
		{
			if (activeObject != null)
			{
				Marshal.ReleaseComObject(activeObject);
			}
		}
	}

	/// <summary>
	/// Unlike GetEvents, this method always creates an Outlook instance and never attaches to a
	/// running one. It throws InvalidOperationException when the Outlook ProgID is not registered.
	/// </summary>
	public static List<OutlookCalendarFolder> GetAllCalendarFolders()
	{
		object outlookApplication = null;
		try
		{
			Type outlookType = Type.GetTypeFromProgID("Outlook.Application");
			if (outlookType == null)
			{
				throw new InvalidOperationException("Outlook is not installed.");
			}
			outlookApplication = Activator.CreateInstance(outlookType);
			object session = outlookApplication.GetType().InvokeMember("Session", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, outlookApplication, Array.Empty<object>());
			object folders = session.GetType().InvokeMember("Folders", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, session, Array.Empty<object>());
			List<OutlookCalendarFolder> list = new List<OutlookCalendarFolder>();
			// The walk starts at level 0 with the session's top-level folders and an empty prefix.
			GetAllCalendarFolders(list, "", folders, 0);
			Marshal.ReleaseComObject(session);
			Marshal.ReleaseComObject(folders);
			return list;
		}
		finally
		{
			if (outlookApplication != null)
			{
				Marshal.ReleaseComObject(outlookApplication);
			}
		}
	}

	/// <summary>
	/// Walks one folder collection with GetFirst and GetNext, and adds folders whose
	/// DefaultItemType is 1 under a prefixed display name with their EntryID.
	/// </summary>
	private static void GetAllCalendarFolders(List<OutlookCalendarFolder> list, string prefix, object folders, int level)
	{
		object folder = folders.GetType().InvokeMember("GetFirst", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod, null, folders, null);
		while (folder != null)
		{
			try
			{
				object itemType = folder.GetType().InvokeMember("DefaultItemType", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, folder, Array.Empty<object>());
				object folderPath = folder.GetType().InvokeMember("FolderPath", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, folder, Array.Empty<object>());
				// The folder path becomes the name directly at the top level. Deeper down it is
				// appended to the parent's name after " / ".
				if ((int)itemType == 1)
				{
					object entryId = folder.GetType().InvokeMember("EntryID", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, folder, Array.Empty<object>());
					list.Add(new OutlookCalendarFolder
					{
						Name = ((string.IsNullOrEmpty(prefix)) ? folderPath.ToString() : (prefix + " / " + ((folderPath != null) ? folderPath.ToString() : null))),
						Id = entryId.ToString()
					});
				}
				object subFolders = folder.GetType().InvokeMember("Folders", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, folder, Array.Empty<object>());
				// Levels 0 and 1 are always descended into. Deeper folders are searched only when
				// they are themselves listed, which keeps the walk out of unrelated subtrees.
				if ((int)itemType == 1 || level <= 1)
				{
					GetAllCalendarFolders(list, (string.IsNullOrEmpty(prefix)) ? folderPath.ToString() : (prefix + " / " + ((folderPath != null) ? folderPath.ToString() : null)), subFolders, level + 1);
				}
				Marshal.ReleaseComObject(subFolders);
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
			}
			finally
			{
				// Releasing and advancing in finally moves the cursor forward even after a
				// failure, so a bad folder cannot make the loop spin on it.
				Marshal.ReleaseComObject(folder);
				folder = folders.GetType().InvokeMember("GetNext", BindingFlags.OptionalParamBinding | BindingFlags.InvokeMethod, null, folders, null);
			}
		}
	}
}
