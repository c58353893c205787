/*
 * Reads calendar data from Microsoft Graph over plain HTTP and JSON. Every request goes through
 * Get, which attaches the caller's bearer token and turns a failed status into an
 * HttpRequestException. Listing calls go through GetPages, which follows @odata.nextLink until
 * none is returned. The base address is read from the settings snapshot on each use, so a changed
 * setting takes effect from the next request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.AppSettings;
using Newtonsoft.Json.Linq;

namespace ManicTime.Office365Calendar;

/// <summary>
/// Reads the user's calendars, a calendar's events in a time window and the mailbox time zone from
/// Microsoft Graph's REST API, following its pages.
/// </summary>
public class DataAccessApi
{
    public const string GraphAddressSettingName = "Office365Calendar.GraphAddress";
    public const string DefaultGraphAddress = "https://graph.microsoft.com/v1.0/";

    /// <summary>
    /// One client shared by all instances. The token goes on each request message rather than in
    /// default headers, so callers with different tokens do not interfere.
    /// </summary>
    private static readonly HttpClient HttpClient = new();
    private readonly GlobalAppSettings settings;

    public DataAccessApi(GlobalAppSettings settings)
    {
        this.settings = settings;
    }

    /// <summary>
    /// Trimming and then adding one slash makes relative paths append to the base. Example: a
    /// setting ending in "v1.0" becomes "v1.0/", so "me/calendars" resolves beneath it instead of
    /// replacing the "v1.0" segment.
    /// </summary>
    private Uri BaseAddress => new((settings.GetSnapshot().Get<string>(GraphAddressSettingName) ?? DefaultGraphAddress).TrimEnd('/') + "/");

    public async Task<Office365Calendar[]> GetCalendars(string accessToken)
    {
        var calendars = new List<Office365Calendar>();
        await foreach (var page in GetPages(accessToken, "me/calendars"))
            calendars.AddRange(page.ToObject<Office365Calendar[]>()!);
        return calendars.ToArray();
    }

    /// <summary>The events of the calendar that overlap from to to, occurrences of recurring events included.</summary>
    public async IAsyncEnumerable<CalendarItem> GetCalendarItemsForCalendar(string accessToken, string calendarId, DateTime from, DateTime to)
    {
        // The calendar id is escaped so that it stays a single path segment. Both window ends go
        // through Utc, which converts them first.
        var path = $"me/calendars/{Uri.EscapeDataString(calendarId)}/calendarView?startDateTime={Utc(from)}&endDateTime={Utc(to)}";
        await foreach (var page in GetPages(accessToken, path))
        {
            foreach (var item in page.ToObject<CalendarItem[]>()!)
                yield return item;
        }
    }

    public async Task<Office365TimeZone> GetCalendarTimeZoneSetting(string accessToken)
    {
        var answer = await Get(accessToken, new Uri(BaseAddress, "me/mailboxSettings/timeZone")).ConfigureAwait(false);
        // The time zone name is the response's "value" string.
        return new Office365TimeZone { TimeZone = (string)answer["value"]! };
    }

    /// <summary>
    /// ToUniversalTime treats an Unspecified value as local. The formatted text, ending in Z, is
    /// escaped so that its colons are percent-encoded in the query.
    /// </summary>
    private static string Utc(DateTime time) =>
        Uri.EscapeDataString(time.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));

    private async IAsyncEnumerable<JArray> GetPages(string accessToken, string path)
    {
        Uri? next = new(BaseAddress, path);
        while (next != null)
        {
            var page = await Get(accessToken, next).ConfigureAwait(false);
            // Each page's items sit in "value"; a page without that field fails the cast.
            yield return (JArray)page["value"]!;
            // The next link is an absolute address that already carries its own query, so it is
            // used as it stands rather than joined to the base.
            next = page["@odata.nextLink"] is { } link ? new Uri((string)link!) : null;
        }
    }

    private static async Task<JObject> Get(string accessToken, Uri address)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, address);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        using var response = await HttpClient.SendAsync(request).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // The error's message is taken from a JSON body's error.message, falling back to the
            // reason phrase. Example: a 401 whose body says "Access token is invalid." gives
            // "Microsoft Graph answered 401: Access token is invalid."
            var message = body.StartsWith('{') ? (string?)JObject.Parse(body)["error"]?["message"] : null;
            throw new HttpRequestException($"Microsoft Graph answered {(int)response.StatusCode}: {message ?? response.ReasonPhrase}", null, response.StatusCode);
        }
        return JObject.Parse(body);
    }
}
