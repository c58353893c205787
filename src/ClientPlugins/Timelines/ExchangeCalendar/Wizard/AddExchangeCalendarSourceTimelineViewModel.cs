/*
 * Runs the single wizard page that connects to an Office 365 calendar account, lists its calendars
 * and saves the user's choices into an Exchange calendar timeline. When an existing timeline is
 * being edited, OnViewLoaded copies its title, interval and stored token into the shared
 * credentials and starts TestConnection at once. For a new timeline the user starts the test
 * through TestConnectionCommand. TestConnection refreshes the token, fills CalendarList and
 * re-checks calendars that were selected before. On Next, CanMoveToNext runs on the UI dispatcher,
 * repairs the interval and calls TestAndCreateOffice365Timeline, which writes everything into a
 * new or the edited timeline and adds or updates it in the wizard state.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        DelegateCommand testConnectionCommand;

        public DelegateCommand TestConnectionCommand
        {
            get { return testConnectionCommand; }
            set { testConnectionCommand = value; }
        }
        private readonly ITimelineFactory timelineFactory;
        private readonly Office365Authentication authentication;
        private readonly Office365Credentials credentials;
        readonly Office365CalendarService office365CalenderService;

        /// <summary>
        /// Set to true only on the editing path in OnViewLoaded. TestConnection passes its negation
        /// to RefreshTokenSilentlyAsync.
        /// </summary>
        private bool shouldRefreshToken;
        /// <summary>
        /// Non-null only while a TestConnection attempt is running. OnCancel uses it to tell
        /// whether there is anything to cancel.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Interval in seconds, kept as text for binding. It is parsed only when the timeline is
        /// saved, so "45" becomes a 45-second TimeSpan.
        /// </summary>
        private string updateInterval;
        public string UpdateInterval
        {
            get { return updateInterval; }
            set
            {
                if (updateInterval == value)
                    return;
                updateInterval = value;
                OnPropertyChanged("UpdateInterval");
            }
        }

        private string title;
        public string Title
        {
            get { return title; }
            set
            {
                if (title == value)
                    return;
                title = value;
                OnPropertyChanged("Title");
            }
        }
        /// <summary>
        /// Starts with the translated default title, an interval of "30" seconds, the test command
        /// enabled and IsAuthSuccess false until a test succeeds.
        /// </summary>
        public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, Office365Credentials credentials, Office365Authentication authentication, Office365CalendarService office365CalenderService)
        {
            this.timelineFactory = timelineFactory;
            this.credentials = credentials;
            this.authentication = authentication;
            this.office365CalenderService=office365CalenderService;
            base.Name = Translation.Current["Exchange timeline"];
            Title = Translation.Current["Exchange timeline"];
            UpdateInterval = "30";
            base.HelpTopic = WebTopics.HelpAddExchangeTimeline;
            IsAuthSuccess = false;
            TestConnectionCommand = new DelegateCommand(TestConnection) { CanExecute = true };
            ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // Only the editing path loads anything here. A new timeline shows no calendars until
            // the user runs the connection test.
            if (State.EditedTimeline != null)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["Exchange timeline"] : State.EditedTimeline.DisplayName;

                // The edited timeline must be an ExchangeCalendarTimeline, otherwise this cast
                // throws.
                var typedTimeline = (ExchangeCalendarTimeline)State.EditedTimeline;
                // The stored TimeSpan is shown as invariant-culture seconds, so 30 minutes appears
                // as "1800". A fractional value such as "1800.5" later fails int.TryParse and is
                // reset to 30.
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture);


                // The token is copied into the shared credentials only when one is stored. This
                // lets the refresh below start from this timeline's own token.
                if (typedTimeline.AccessToken != null)
                {
                    credentials.SetGlobalCredentialsFromTimelineOptions(typedTimeline);
                }

                shouldRefreshToken = true;

                // The button stays disabled during the automatic test. Only the failure path in
                // TestConnection re-enables it.
                TestConnectionCommand.CanExecute = false;
                TestConnection();
            }
        }

        /// <summary>
        /// async void, so every failure from the refresh or the calendar load must be handled in
        /// the catch below. On failure it sets Error, shows the connection status, hides the list
        /// and re-enables the test command.
        /// </summary>
        private async void TestConnection()
        {
            Error = null;
            ConnectionStatusVisible = false;
            NoCalendarsSelectedMessageVisible = false;

            try
            {
                IsRefreshing = true;

                ShowCancelButton = true;
                cancellationTokenSource = new CancellationTokenSource();

                // Passes false when editing an existing timeline and true for a new one. The token
                // source is kept in the field so OnCancel can cancel it.
                await authentication.RefreshTokenSilentlyAsync(!shouldRefreshToken, cancellationTokenSource.Token).ConfigureAwait(false);

                await LoadCalendarListAsync().ConfigureAwait(false);

                IsAuthSuccess = true;
            }
            catch (Exception exception)
            {
                Error = exception;
                ConnectionStatusVisible = true;
                IsAuthSuccess = false;
                ApplicationLog.WriteError(exception);
                CalendarListVisible = false;
                // After ConfigureAwait(false) this code may run off the UI thread, so the command
                // is re-enabled through the dispatcher.
                Application.Current.Dispatcher.Invoke(EnableTestConnection);
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                // Clearing the field makes a later OnCancel a no-op once the attempt has ended.
                cancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Replaces CalendarList with the service's items, then checks those whose Id is stored in
        /// the edited timeline. For example, stored ids a and c against a list a, b, c check a and
        /// c. For a new timeline editedTimeline is null, so IsChecked stays as the service returned
        /// it.
        /// </summary>
        private async Task LoadCalendarListAsync()
        {
            var editedTimeline = (ExchangeCalendarTimeline)State.EditedTimeline;

            var calendarList = await office365CalenderService.GetCalendarViewModelItems();

            CalendarList = calendarList;
            if (editedTimeline?.SelectedCalendars != null)
            {
                CalendarList.Each(model =>
                {
                    if (editedTimeline.SelectedCalendars.Contains(model.Id))
                    {
                        model.IsChecked = true;
                    }

                });
            }
            CalendarListVisible = true;
        }

        public override Task<bool> CanMoveToNextPage()
        {

            // Task.Run keeps the caller from blocking, but the work itself goes straight back to
            // the UI thread in CanMoveToNextOnUiThread, because it reads bound properties and shows a
            // message box.
            return Task.Run(CanMoveToNextOnUiThread);
        }

        /// <summary>
        /// An edited timeline keeps its own color. A new one gets the fixed RGB value (79, 113,
        /// 205).
        /// </summary>
        private int GetColor()
        {
            return (State.EditedTimeline != null) 
                ? ((ExchangeCalendarTimeline)State.EditedTimeline).Color 
                : ColorHelper.RgbValuesToColor(79, 113, 205);
        }

        /// <summary>
        /// Returns true only after the timeline has been added or updated in State. It returns
        /// false when no calendar is checked or when anything throws; an exception also sets Error
        /// and clears IsAuthSuccess. The fields are assigned before the calendar check, so an
        /// edited timeline object already carries the new title and token even when false is
        /// returned.
        /// </summary>
        private bool TestAndCreateOffice365Timeline()
        {
            try
            {
                // A new timeline comes from the factory, with the source type name passed as both
                // arguments.
                var timeline = State.EditedTimeline == null
                ? (ExchangeCalendarTimeline)timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.SourceTypeName, ExchangeCalendarLoaderPluginConstants.SourceTypeName)
                : (ExchangeCalendarTimeline)State.EditedTimeline;

                if (State.EditedTimeline == null)
                {
                    timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
                }

                timeline.DisplayName = (string.IsNullOrEmpty(Title) ? Translation.Current["Exchange timeline"] : Title);
                // An empty value gives 30 seconds and "120" gives two minutes. Non-numeric text
                // would throw into the catch, but CanMoveToNext has already replaced such text
                // with "30".
                timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 30 : int.Parse(UpdateInterval));

                timeline.Color = GetColor();

                #region new token auth

                ((ConcurrentDictionary<string, object>)timeline.Properties).TryRemove("unreadable-property-1", out _);
                ((ConcurrentDictionary<string, object>)timeline.Properties).TryRemove("unreadable-property-2", out _);

                // Token fields come from the shared credentials, which the refresh in
                // TestConnection updated. The expiry is stored as ISO 8601 text.
                timeline.AccessToken = credentials.AccessToken;
                timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(credentials.ValidUntilUtc);

                timeline.SerializedTokenCacheFormat = credentials.SerializedTokenCacheFormat;

                if(credentials.SerializedTokenCache != null)
                {

                    // Each cache element is widened to int and stored as an int array. When the
                    // cache is null, the timeline keeps its previous value.
                    timeline.SerializedTokenCache = credentials.SerializedTokenCache.Select(i => (int)i).ToArray();
                }

                timeline.SourceAddress="";
                #endregion



                // Checked items in CalendarList are the only source of the selection. If no test
                // has filled CalendarList, Where throws and the catch reports it as Error.
                var selectedCalendars = CalendarList.Where(a => a.IsChecked).ToArray();
                if (!selectedCalendars.Any())
                {
                    ViewHelper.ShowMessage(Application.Current.MainWindow, Translation.Current["Please select at least one calendar"],
                        Translation.Current["No Calendar Selected"], MessageButtons.Ok);
                    // This flag also stops CanMoveToNext from showing the connection error for
                    // this case.
                    NoCalendarsSelectedMessageVisible = true;
                    return false;
                }


                NoCalendarsSelectedMessageVisible = false;

                timeline.SelectedCalendars = selectedCalendars.Select(a => a.Id).ToArray();


                // Whether State holds an edited timeline decides between adding a new entry and
                // updating the existing one.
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
            catch (Exception exception)
            {
                IsAuthSuccess = false;
                Error = exception;
            }
            return false;
        }

        /// <summary>
        /// Single-page wizard: there is no next page, and IsLastPage makes Next act as finish.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage => true;

        /// <summary>
        /// Cancel acts only while a connection test is running: it cancels the test, disposes the
        /// source and closes the wizard. Otherwise this override does nothing.
        /// </summary>
        protected override void OnCancel()
        {
            // Read once: the refresh's finally block may clear the field on another thread.
            var source = cancellationTokenSource;
            if (source != null)
            {
                source.Cancel();
                source.Dispose();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }

        /// <summary>
        /// Returns bool only so it fits Dispatcher.Invoke as a Func&lt;bool&gt;.
        /// </summary>
        private bool EnableTestConnection()
        {
            TestConnectionCommand.CanExecute = true;
            return true;
        }

        private bool CanMoveToNextOnUiThread()
        {
            return Application.Current.Dispatcher.Invoke(CanMoveToNext);
        }

        private bool CanMoveToNext()
        {
            // Update rate must be a valid number
            if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
            {
                // Invalid text such as "abc" is replaced by 30 seconds and does not block the
                // page.
                UpdateInterval = "30";
            }


            if (TestAndCreateOffice365Timeline())
            {
                return true;
            }
            else
            {
                // On failure the connection status is shown unless the cause was the missing
                // calendar selection, which already has its own message.
                ConnectionStatusVisible = !NoCalendarsSelectedMessageVisible;
                return false;
            }
        }

        private bool isAuthSuccess;
        public bool ConnectionStatusVisible
        {
            get { return connectionStatusVisible; }
            set
            {
                if (connectionStatusVisible == value)
                    return;
                connectionStatusVisible = value;
                OnPropertyChanged("ConnectionStatusVisible");
            }
        }

        /// <summary>
        /// Raised only on an actual change, like the other properties here. It becomes true after
        /// the token refresh and calendar load both succeed.
        /// </summary>
        public bool IsAuthSuccess
        {
            get { return isAuthSuccess; }
            set
            {
                if (isAuthSuccess == value)
                    return;
                isAuthSuccess = value;
                OnPropertyChanged("IsAuthSuccess");
            }
        }


        private Exception error;
        private bool connectionStatusVisible;

        /// <summary>
        /// Compared by reference, so assigning the same exception object again raises no change
        /// notification.
        /// </summary>
        public Exception Error
        {
            get
            {
                return error;
            }
            set
            {
                if (error == value)
                    return;
                error = value;
                OnPropertyChanged("Error");
            }
        }

        private bool noCalendarSelectedMessageVisible;

        public bool NoCalendarsSelectedMessageVisible
        {
            get
            {
                return noCalendarSelectedMessageVisible;
            }
            set
            {
                if (noCalendarSelectedMessageVisible == value)
                    return;
                noCalendarSelectedMessageVisible = value;
                OnPropertyChanged(nameof(NoCalendarsSelectedMessageVisible));
            }
        }

        private string connectionErrorHelpTopic;
        public string ConnectionErrorHelpTopic
        {
            get { return connectionErrorHelpTopic; }
            set
            {
                if (connectionErrorHelpTopic == value)
                    return;
                connectionErrorHelpTopic = value;
                OnPropertyChanged("ConnectionErrorHelpTopic");
            }
        }

        private bool calendarListVisible;
        public bool CalendarListVisible
        {
            get { return calendarListVisible; }
            set
            {
                if (calendarListVisible == value)
                    return;
                calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        private Office365CalendarViewModelItem[] calendarList;

        /// <summary>
        /// Null until the first successful calendar load. Assigning a new array re-binds the whole
        /// list, while checking items changes only their IsChecked.
        /// </summary>
        public Office365CalendarViewModelItem[] CalendarList
        {
            get { return calendarList; }
            set
            {
                if (calendarList == value)
                    return;
                calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }
    }
}
