/*
 * Wizard page that lets the user pick Outlook calendar folders, a title, an update interval in
 * seconds and whether to use categories, then creates or updates an Outlook calendar timeline.
 * When the view loads it reads every calendar folder from OutlookCalendarImporter, pre-checks the
 * right folders and, in edit mode, copies the edited timeline's settings into the bound
 * properties. A null State.EditedTimeline means a new timeline is being added; otherwise that
 * timeline is edited in place. When the wizard asks to advance, CanMoveToNextPage runs OnClose on
 * the UI dispatcher, and AddOutlookCalendarTimeline imports the next 30 days of events and adds or
 * updates the timeline in the shared wizard State. A failure keeps the page open, stores any
 * exception in Error and shows the connection status.
 */
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WebTopics = Finkit.ManicTime.Common.WebTopics;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;
        /// <summary>
        /// Kept as text for binding; parsed as whole seconds when the timeline is saved.
        /// </summary>
        private string updateInterval;
        private string title;
        private List<OutlookCalendarModelItem> outlookCalendars;
        private bool connectionStatusVisible;
        private Exception error;
        private bool useCategories;

        public string UpdateInterval
        {
            get => updateInterval;
            set
            {
                if (updateInterval == value)
                    return;

                updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (title == value)
                    return;

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get => outlookCalendars;
            set
            {
                if (outlookCalendars == value)
                    return;

                outlookCalendars = value;
                OnPropertyChanged(nameof(OutlookCalendars));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value)
                    return;

                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get => error;
            set
            {
                if (error == value)
                    return;

                error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// True only when more than one folder is loaded; a null list gives false because the
        /// lifted comparison with null is false.
        /// </summary>
        public bool MultipleCalendars => OutlookCalendars?.Count > 1;

        public bool UseCategories
        {
            get => useCategories; 
            set
            {
                if (useCategories == value)
                    return;

                useCategories = value;
                OnPropertyChanged(nameof(UseCategories));
            }
        }

        /// <summary>
        /// Sets defaults for a new timeline; OnViewLoaded overwrites them in edit mode.
        /// </summary>
        public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings) 
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;

            Name = Translation.Current[Constants.AddOutlookTimelineDisplayName];
            Title = Translation.Current[Constants.AddOutlookTimelineDisplayName];
            UpdateInterval = Constants.DefaultUpdateInterval;
            HelpTopic = WebTopics.HelpAddOutlookTimeline;
            UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            try
            {
                // If the folders can't be read, the error is shown and the wizard closes with
                // Cancel, so none of the setup below runs.
                OutlookCalendars = OutlookCalendarImporter.GetAllCalendarFolders().Select(x => new OutlookCalendarModelItem { OutlookCalendarFolder = x }).ToList();
            }
            catch (Exception e)
            {
                ViewHelper.ShowError(WindowHost, e);
                OnCloseRequested(MessageButtons.Cancel);

                return;
            }

            // A lone folder is checked so the user doesn't have to tick it.
            if (OutlookCalendars.Count == 1)
            {
                OutlookCalendars[0].IsChecked = true;
            }

            if (State.EditedTimeline != null)
            {
                // Folders are matched to the stored calendars by folder Id, so renamed folders
                // stay checked.
                OutlookCalendars.Where(OutlookCalendarExists).Each(x => x.IsChecked = true);

                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current[Constants.OutlookTimelineDefaultTitle] : State.EditedTimeline.DisplayName;
                // The TimeSpan is shown as total seconds, e.g. five minutes becomes "300".
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                // The edited timeline is assumed to be an OutlookCalendarTimeline; any other type
                // makes this cast throw.
                UseCategories = ((OutlookCalendarTimeline)State.EditedTimeline).UseCategories;
            }

            // Prompts bindings that depend on CanMoveToNextPage to re-check it now that the
            // folders and settings are loaded.
            OnPropertyChanged(nameof(CanMoveToNextPage));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // OnClose reads and sets bound properties, so it is marshalled onto the UI thread; the
            // background task only lets the wizard await the result.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(OnClose));
        }

        private bool OnClose()
        {
            // Empty or non-numeric input such as "abc" is replaced with the default, so the
            // int.Parse during save receives the default rather than that text.
            if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out var interval))
            {
                UpdateInterval = Constants.DefaultUpdateInterval;
            }

            if (AddOutlookCalendarTimeline())
            {
                return true;
            }

            // Saving failed or no folder was checked; the page stays open and the status area is
            // shown.
            ConnectionStatusVisible = true;
            return false;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // Single-page wizard: there is no next page and this page finishes it.
            return null;
        }

        public override bool IsLastPage => true;

        private bool OutlookCalendarExists(OutlookCalendarModelItem x)
        {
            return ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.Any(c => c.OutlookCalendarId == x.OutlookCalendarFolder.Id);
        }

        private bool AddOutlookCalendarTimeline()
        {
            try
            {
                // Only checked folders become calendars; each keeps its stored color in edit mode,
                // through GetColor.
                var outlookCalendars = OutlookCalendars.Where(x => x.IsChecked).Select(x => new OutlookCalendar { Name = x.OutlookCalendarFolder.Name, OutlookCalendarId = x.OutlookCalendarFolder.Id, Color = GetColor(x.OutlookCalendarFolder.Id) }).ToList();
                // With nothing checked nothing is saved, and OnClose keeps the page open.
                if (outlookCalendars.Count() == 0)
                {
                    return false;
                }

                OutlookCalendarTimeline timeline;
                if (State.EditedTimeline == null)
                {
                    // The registered type name is used for both factory arguments and the source type
                    // name for SourceTypeName.
                    timeline = (OutlookCalendarTimeline)timelineFactory.Create(OutlookCalendarPlugin.TimelineTypeName, OutlookCalendarPlugin.TimelineTypeName);
                    timeline.SourceTypeName = OutlookCalendarPlugin.SourceTypeName;
                }
                else
                {
                    timeline = (OutlookCalendarTimeline)State.EditedTimeline;
                }

                timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current[Constants.DefaultTimelineDisplayName];
                // The interval is stored in seconds, e.g. "600" becomes a ten-minute TimeSpan.
                timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? Constants.DefaultUpdateIntervalInSeconds : int.Parse(UpdateInterval));

                timeline.OutlookCalendars = outlookCalendars;
                timeline.UseCategories = UseCategories;
                // Events are loaded from today's date to the date 30 days ahead, using the
                // configured day-start shift; the factories create groups and activities owned by
                // this timeline.
                OutlookCalendarImporter.GetEvents(outlookCalendars, UseCategories,
                    () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline),
                    Clock.Now().Date, Clock.Now().AddDays(30).Date, globalAppSettings.GetSnapshot().GetDayStartShift());
                timeline.SourceAddress = "";

                // New timelines are added to the wizard state, and edited ones are updated in
                // place.
                if (State.EditedTimeline == null)
                {
                    State.AddTimeline(timeline);
                }
                else 
                {
                    State.UpdateTimeline(timeline);
                }                

                return true;
            }
            catch (Exception e)
            {
                // Any failure in building, importing or saving is kept for the view, and the
                // method returns false.
                Error = e;
            }

            return false;
        }

        /// <summary>
        /// Returns the color stored for this folder Id in the edited timeline, or a fixed default
        /// for new calendars.
        /// </summary>
        private int GetColor(string id) 
        {
            if (State.EditedTimeline != null) 
            {
                // SingleOrDefault throws if two stored calendars share the Id; that exception is
                // caught in AddOutlookCalendarTimeline and ends up in Error.
                var outlookCalendar = ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.SingleOrDefault(x => x.OutlookCalendarId == id);
                if (outlookCalendar != null) 
                {
                    return outlookCalendar.Color;
                }
            }

            return ColorHelper.RgbValuesToColor(94, 137, 202);
        }
    }
}
