/*
 * A wizard page for adding or editing a Google Calendar timeline. For a new timeline, the
 * Authorize command obtains Google credentials under a random per-instance key and then loads the
 * calendar list. For an existing timeline, OnViewLoaded loads the list under the timeline's own
 * key and re-checks its saved calendars. When the wizard moves on, CanMoveToNextPage runs
 * UpdateTimeline on the UI dispatcher. UpdateTimeline builds or updates the timeline from the
 * checked calendars and adds it to the shared wizard state or updates it there. The page is the
 * only and last one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using DelegateCommand = Finkit.ManicTime.Client.Main.Views.DelegateCommand;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    /// <summary>
    /// The credential lookup and the calendar list lookup both use this key. It also becomes the
    /// new timeline's TimelineKey, so the stored credentials and the timeline share it.
    /// </summary>
    private readonly string m_serviceKey = Guid.NewGuid().ToString();
    private readonly ITimelineFactory m_timelineFactory;
    private readonly GoogleCalendarService m_googleCalendarService;
    private string m_title = null!;
    private bool m_connectionStatusVisible;
    private Exception? m_error;
    private GoogleCalendarListItem[] m_calendarList = null!;
    private bool m_calendarListVisible;
    private string m_connectionErrorHelpTopic = null!;
    /// <summary>
    /// This stays null until an authorization returns. It is cleared when an attempt throws, and
    /// both ConnectionSuccessful and UpdateTimeline read it.
    /// </summary>
    private UserCredential? credential;
    /// <summary>
    /// This is non-null only while Authorize awaits credentials, which is how OnCancel tells that
    /// an authorization is pending.
    /// </summary>
    private CancellationTokenSource? cancellationTokenSource;

    public DelegateCommand AuthorizeCommand { get; private set; } = null!;

    public string Title
    {
        get => m_title;
        set
        {
            if (m_title == value)
                return;
            m_title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public bool ConnectionStatusVisible
    {
        get => m_connectionStatusVisible;
        set
        {
            if (m_connectionStatusVisible == value)
                return;
            m_connectionStatusVisible = value;
            OnPropertyChanged(nameof(ConnectionStatusVisible));
            // ConnectionSuccessful has no setter of its own, so this makes bindings re-read it
            // whenever the status is shown or hidden.
            OnPropertyChanged(nameof(ConnectionSuccessful));
        }
    }

    public Exception? Error
    {
        get => m_error;
        set
        {
            // Exceptions are compared by reference, so assigning the same instance again does not
            // show it a second time.
            if (m_error == value)
                return;
            m_error = value;
            ViewHelper.ShowError(WindowHost, m_error);
            OnPropertyChanged(nameof(Error));
        }
    }

    public GoogleCalendarListItem[] CalendarList
    {
        get => m_calendarList;
        set
        {
            if (m_calendarList == value)
                return;
            m_calendarList = value;
            OnPropertyChanged(nameof(CalendarList));
        }
    }

    public bool CalendarListVisible
    {
        get => m_calendarListVisible;
        set
        {
            if (m_calendarListVisible == value)
                return;
            m_calendarListVisible = value;
            OnPropertyChanged(nameof(CalendarListVisible));
        }
    }

    public string ConnectionErrorHelpTopic
    {
        get => m_connectionErrorHelpTopic;
        set
        {
            if (m_connectionErrorHelpTopic == value)
                return;
            m_connectionErrorHelpTopic = value;
            OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
        }
    }

    public bool ConnectionSuccessful
    {
        get
        {
            // Example: on a new timeline before authorizing, both values are null and this returns
            // false. When editing, it is true unless Error is set.
            if (State.EditedTimeline == null && credential == null)
                return false;
            return Error == null;
        }
    }

    public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
    {
        m_timelineFactory = timelineFactory;
        m_googleCalendarService = googleCalendarService;
        Name = Translation.Current["TimelineTypeGoogleCalendar"];
        Title = Translation.Current["TimelineTypeGoogleCalendar"];
        HelpTopic = WebTopics.HelpAddGoogleTimeline;

        AuthorizeCommand = new DelegateCommand(Authorize);
        ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
    }

    public override async void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);
        var isNewTimeline = State.EditedTimeline == null;
        if (!isNewTimeline)
        {
            // An existing timeline with an empty name shows a placeholder title.
            Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ?
                Translation.Current["DefaultNamePlaceHolder"] :
                State.EditedTimeline.DisplayName;
            // Async void: an error loading the list is shown here, as no caller can catch it.
            try
            {
                await RefreshListAsync();
            }
            catch (Exception ex)
            {
                Error = ex;
                ConnectionStatusVisible = true;
            }
        }
        // Only new timelines need authorizing, because an existing one reuses the credentials
        // under its stored key.
        AuthorizeCommand.CanExecute = isNewTimeline;
    }

    /// <summary>
    /// This is an async void command handler, so every exception is caught inside it.
    /// </summary>
    private async void Authorize()
    {
        IsRefreshing = true;
        ShowCancelButton = true;

        try
        {
            // A fresh source for each attempt is stored so that OnCancel can cancel it.
            cancellationTokenSource = new CancellationTokenSource();

            await AuthorizeAsync(cancellationTokenSource.Token);
        }
        catch (OperationCanceledException)
        {
            //ignore
        }
        catch (Exception ex)
        {
            // AuthorizeAsync assigns credential only after its await returns, so a failure could
            // leave an earlier value. Clearing it keeps ConnectionSuccessful and UpdateTimeline
            // consistent.
            credential = null;
            Error = ex;
        }
        finally
        {
            ShowCancelButton = false;
            IsRefreshing = false;
            // Once cleared, a later cancel no longer cancels or closes anything.
            cancellationTokenSource = null;
        }

        try
        {
            // The list is loaded even after a cancelled or failed attempt, using the per-instance
            // key.
            await RefreshListAsync();
        }
        catch (Exception ex)
        {
            Error = ex;
        }

        // IsLastPage is constant, but raising this lets the wizard re-evaluate its buttons after
        // authorization.
        OnPropertyChanged(nameof(IsLastPage));

        ConnectionStatusVisible = true;
    }

    private async Task RefreshListAsync()
    {
        // EditedTimeline must be null or a GoogleCalendarTimeline, or this cast throws.
        var editedTimeline = (GoogleCalendarTimeline)State.EditedTimeline;
        if (editedTimeline == null)
        {
            CalendarList = await m_googleCalendarService.GetCalendarList(m_serviceKey);
            CalendarListVisible = true;
            return;
        }

        CalendarList = await m_googleCalendarService.GetCalendarList(editedTimeline.TimelineKey);

        if (editedTimeline.CalendarsToShow != null)
        {
            // Saved ids are checked. Other items keep whatever IsChecked value the service
            // returned.
            CalendarList.Each(item =>
            {
                if (editedTimeline.CalendarsToShow.Contains(item.Id))
                    item.IsChecked = true;
            });
        }

        CalendarListVisible = true;
    }

    private async Task<bool> AuthorizeAsync(CancellationToken cancellationToken)
    {
        // A null result leaves the page unconnected, and UpdateTimeline refuses a new timeline in
        // that case.
        credential = await m_googleCalendarService.GetCredentialsAsync(m_serviceKey, cancellationToken);
        return credential != null;
    }

    public override async Task<bool> CanMoveToNextPage()
    {
        // The pool task immediately marshals back to the dispatcher, so the real work runs on the
        // UI thread while the caller awaits.
        return await Task.Factory.StartNew(UpdateTimeline);
    }

    public override WizardModel<TimelineEditorWizardState>? GetNextPage()
    {
        return null;
    }

    public override bool IsLastPage => true;

    protected override void OnCancel()
    {
        // This acts only during a pending authorization. Cancelling makes AuthorizeAsync throw
        // OperationCanceledException, which Authorize ignores, and the window then closes with
        // Cancel.
        if (cancellationTokenSource != null)
        {
            cancellationTokenSource.Cancel();

            cancellationTokenSource.Dispose();

            OnCloseRequested(MessageButtons.Cancel);
        }
    }

    private bool UpdateTimeline()
    {

        // Invoke blocks the pool thread until the lambda finishes and passes its bool back.
        return Application.Current.Dispatcher.Invoke(() =>
        {
            // The status is hidden while validating and shown again only on a selection error.
            ConnectionStatusVisible = false;

            GoogleCalendarTimeline timeline;

            if (State.EditedTimeline == null)
            {
                // A new timeline without credentials cannot finish, and no error is shown here.
                if (credential == null)
                    return false;

                // The new timeline is created and filled here.
                timeline = (GoogleCalendarTimeline)m_timelineFactory.Create(GoogleCalendarPlugin.TimelineTypeName, GoogleCalendarPlugin.TimelineTypeName);
                timeline.SourceTypeName = GoogleCalendarPlugin.SourceTypeName;
                timeline.SourceAddress = "";
                timeline.TimelineKey = m_serviceKey;
            }
            else
            {
                timeline = (GoogleCalendarTimeline)State.EditedTimeline;
            }

            // An empty title falls back to the translated default name.
            timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["GoogleCalendarTimeline"];
            // The timeline refreshes every 180 minutes, which is 3 hours.
            timeline.UpdateInterval = TimeSpan.FromMinutes(180);

            // CalendarList is null when loading it failed; that counts as no calendar checked.
            var selectedCalendars = CalendarList?.Where(c => c.IsChecked).ToArray() ?? [];

            // Example: with three calendars listed and none checked, an error is shown and the
            // page does not advance.
            if (!selectedCalendars.Any())
            {
                Error = new ArgumentException("TimelineServiceNotSelected");
                ConnectionStatusVisible = true;
                return false;
            }

            timeline.CalendarsToShow = selectedCalendars.Select(c => c.Id).ToArray();

            // A new timeline is added to the state, and an edited one is updated in place.
            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);

            return true;
        });
    }
}
