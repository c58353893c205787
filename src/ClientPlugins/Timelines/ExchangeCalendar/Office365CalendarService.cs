/*
 * Wraps Office 365 calendar reads so that each one first makes sure the shared credentials hold an
 * access token valid for at least five more minutes. Calendars, the calendar time zone setting and
 * items per calendar are all read through DataAccessApi using that shared access token. When the
 * token is renewed and a timeline was passed in, the new token state is copied onto that timeline.
 * The timeline is then saved through the messaging client, and its timestamp is taken from the
 * saved result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Main.Logic;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365CalendarService
{
    private readonly Office365Authentication _authentication;

    private readonly Office365Credentials _globCredentials;

    private readonly TimelinesMessageClient _timelinesMessageClient;

    private readonly DataAccessApi _dataAccessApi;

    public Office365CalendarService(Office365Credentials globCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient, DataAccessApi dataAccessApi)
    {
        _globCredentials = globCredentials;
        _authentication = authentication;
        _timelinesMessageClient = timelinesMessageClient;
        _dataAccessApi = dataAccessApi;
    }

    public async IAsyncEnumerable<CalendarWithItems> GetSelectedCalendarsWithItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
    {
        await ValidateToken(timeline).ConfigureAwait(false);
        Office365Calendar[] source = await _dataAccessApi.GetCalendars(_globCredentials.AccessToken).ConfigureAwait(false);
        string[] selectedIds = timeline?.SelectedCalendars;
        // With no timeline, or an empty selection, only calendars flagged IsDefault are used;
        // otherwise only calendars whose Id appears in the selection are used, and selected ids
        // with no matching calendar are skipped.
        List<Office365Calendar> calendars = (EnumerableHelper.IsNullOrEmpty(selectedIds) ? source.Where((Office365Calendar e) => e.IsDefault) : source.Where((Office365Calendar e) => selectedIds.Contains(e.Id))).ToList();
        foreach (Office365Calendar calendar in calendars)
        {
            // All items in the from–to range are buffered into an array before the calendar is
            // yielded, so the caller gets each calendar complete, one at a time.
            CalendarItem[] calendarItems = await GetCalendarItems(calendar.Id, from, to).ToArrayAsync();
            yield return new CalendarWithItems(calendar, calendarItems);
        }

        async IAsyncEnumerable<CalendarItem> GetCalendarItems(string calendarId, DateTime itemsFrom, DateTime itemsTo)
        {
            await foreach (CalendarItem item in _dataAccessApi.GetCalendarItemsForCalendar(_globCredentials.AccessToken, calendarId, itemsFrom, itemsTo).ConfigureAwait(false))
            {
                yield return item;
            }
        }
    }

    public async Task<Office365Calendar[]> GetCalendars(ExchangeCalendarTimeline timeline = null)
    {
        await ValidateToken(timeline).ConfigureAwait(false);
        return await _dataAccessApi.GetCalendars(_globCredentials.AccessToken).ConfigureAwait(false);
    }

    public async Task<Office365CalendarViewModelItem[]> GetCalendarViewModelItems()
    {
        // GetCalendars is called without a timeline, so a renewed token is not saved to any
        // timeline here. Every item starts unchecked, and a calendar with a null or empty Color
        // gets the default calendar color.
        return (await GetCalendars().ConfigureAwait(false)).Select((Office365Calendar a) => new Office365CalendarViewModelItem
        {
            Id = a.Id,
            Name = a.Name,
            IsChecked = false,
            CalendarColor = ClientColorHelper.FromArgb(a.Color.IsNullOrEmpty() ? Office365DefaultCalendarColor.Get() : ColorHelper.ToArgb(a.Color))
        }).ToArray();
    }

    public async Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline timeline = null)
    {
        await ValidateToken(timeline).ConfigureAwait(false);
        return await _dataAccessApi.GetCalendarTimeZoneSetting(_globCredentials.AccessToken).ConfigureAwait(false);
    }

    private async Task ValidateToken(ExchangeCalendarTimeline timeline, CancellationToken cancellationToken = default)
    {
        // Renews when expiry is under five minutes away: valid until 10:03 UTC at 10:00 UTC gives
        // 10:03 < 10:05, so it renews. Full authentication runs when no token cache exists;
        // otherwise a silent refresh is tried.
        if (_globCredentials.ValidUntilUtc < DateTime.UtcNow.AddMinutes(5.0))
        {
            if (_globCredentials.SerializedTokenCache == null)
            {
                await _authentication.AuthenticateAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await _authentication.RefreshTokenSilentlyAsync(false, cancellationToken).ConfigureAwait(false);
            }
            // The timeline is saved only when a renewal happened, so a still-fresh token causes no
            // save.
            if (timeline != null)
            {
                SaveTokenCache(timeline);
            }
        }
    }

    private void SaveTokenCache(ExchangeCalendarTimeline exchTimeline)
    {
        exchTimeline.AccessToken = _globCredentials.AccessToken;
        exchTimeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_globCredentials.ValidUntilUtc);
        // Each cache byte is widened to one int for storage on the timeline.
        exchTimeline.SerializedTokenCache = _globCredentials.SerializedTokenCache.Select((byte a) => (int)a).ToArray();
        exchTimeline.SerializedTokenCacheFormat = _globCredentials.SerializedTokenCacheFormat;
        // Blocks on the save via Result and copies the Timestamp of the returned Timeline back
        // onto the passed timeline.
        exchTimeline.Timestamp = (_timelinesMessageClient.SaveTimeline(exchTimeline, CancellationToken.None).Result as Timeline).Timestamp;
    }
}
