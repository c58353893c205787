/*
 * Reads a Google account's calendar list and events for a timeline. Each public call first
 * authorizes the timeline key with read-only calendar scope, builds a CalendarService from those
 * credentials, and disposes it when the call ends. Tokens are kept in a FileDataStore at the key
 * path, so the timeline key picks which stored authorization is reused or created. Event fetches
 * load the color table once into CalendarColors and hand it to GoogleApiService, while calendar
 * lists become unchecked list items with brushes taken from each calendar's background color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Util.Store;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarService
{
    /// <summary>
    /// Created with fullPath set to true, so keyPath is used as given rather than placed under the
    /// user's application data folder.
    /// </summary>
    private readonly FileDataStore fileDataStore;
    private readonly string clientSecret;
    private readonly string clientId;
    
    /// <summary>
    /// Stays null until the first GetCalendarEvents call fills it or a caller sets it; it is shared
    /// across all timeline keys, so colors fetched under one key are reused for the others.
    /// </summary>
    private IDictionary<string, ColorDefinition> calendarColors;
    public IDictionary<string, ColorDefinition> CalendarColors
    {
        get => calendarColors;
        set => calendarColors = value;
    }
    
    // Public constructor with key path
    public GoogleCalendarService(string keyPath)
    {
        clientSecret = StringLookup.GetString(30070);
        clientId = StringLookup.GetString(30221);
        fileDataStore = new(keyPath, true);
    }

    /// <summary>
    /// The broker reuses a token stored under timelineKey if one exists, otherwise it starts an
    /// interactive browser sign-in; an ArgumentException is replaced by a plain Exception with a
    /// looked-up message and no inner exception.
    /// </summary>
    public async Task<UserCredential> GetCredentialsAsync(string timelineKey,
        CancellationToken cancellationToken)
    {
        try
        {
            var clientSecret = new ClientSecrets
            {
                ClientId = this.clientId,
                ClientSecret = this.clientSecret
            };


            var scope = new string[] { CalendarService.Scope.CalendarReadonly };
            return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    clientSecret,
                    scope,
                    timelineKey,
                    cancellationToken,
                    fileDataStore)
                .ConfigureAwait(false);
        }
        catch (ArgumentException)
        {
            throw new Exception(StringLookup.GetString(30150));
        }
    }
        
    public async Task<CalendarEventGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
    {
        if (CalendarColors == null)
        {
            // Colors are loaded through their own service instance, so a first call authorizes
            // twice before events are read.
            await GetColorsWrapperAsync(timelineKey);
        }
            
        
        using var service = await GetCalendarServiceAsync(timelineKey).ConfigureAwait(false);
        return await GoogleApiService.GetCalendarEventsAsync(service, from, to, calendarIds, CalendarColors)
            .ConfigureAwait(false);
    }
        
    public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
    {
        using var service = await GetCalendarServiceAsync(timelineKey).ConfigureAwait(false);
        var result = await GoogleApiService.GetCalendarListAsync(service);
        return result.Items.Select(GetCalendarListItem).ToArray();
    }
        
    private async Task GetColorsWrapperAsync(string timelineKey)
    {
        using var service = await GetCalendarServiceAsync(timelineKey).ConfigureAwait(false);
        CalendarColors = await GoogleApiService.GetColorsAsync(service);
    }
        
    /// <summary>
    /// A packed value such as 0xFF336699 splits into A 255, R 51, G 102, B 153, which are copied
    /// into a WPF color.
    /// </summary>
    private Color GetColorFromArgb(int colorInt)
    {
        var color = System.Drawing.Color.FromArgb(colorInt);
        return Color.FromArgb(color.A, color.R, color.G, color.B);
    }
        
    private async Task<CalendarService> GetCalendarServiceAsync(string timelineKey)
    {
        // Uses CancellationToken.None, so sign-in started from here cannot be cancelled.
        var credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            
        var applicationName = StringLookup.GetString(30177);
        return new CalendarService(new Google.Apis.Services.BaseClientService.Initializer
        {
            HttpClientInitializer = credentials,
            ApplicationName = applicationName
        });
    }
        
    private GoogleCalendarListItem GetCalendarListItem(CalendarListEntry calendarListEntry)
    {
        return new GoogleCalendarListItem
        {
            IsChecked = false,
            Summary = calendarListEntry.Summary,
            Id = calendarListEntry.Id,
            Description = calendarListEntry.Description,
            BackgroundColor = new SolidColorBrush(GetColorFromArgb(ColorHelper.ToArgb(calendarListEntry.BackgroundColor))),
        };
    }
}
