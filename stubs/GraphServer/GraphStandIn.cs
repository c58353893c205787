// Stand-in of Microsoft Graph's calendar endpoints, on 127.0.0.1: the user's calendars, a calendar's
// events that fall in the requested window (in pages), and the mailbox time zone, from a JSON data
// file; a request without the data file's bearer token is refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GraphServer;

public sealed class GraphStandIn : IDisposable
{
    /// <summary>
    /// Pages hold two values here, so that small data files still page; Graph's default page for
    /// events is larger.
    /// </summary>
    private const int PageSize = 2;
    private readonly JObject data;
    private readonly HttpListener listener = new();

    /// <summary>Graph's address on this stand-in, to hand the calendar part as its setting.</summary>
    public string Address { get; }

    public GraphStandIn(string dataJson, int port)
    {
        data = JsonConvert.DeserializeObject<JObject>(dataJson, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })!;
        Address = $"http://127.0.0.1:{port}/v1.0/";
        listener.Prefixes.Add(Address);
        listener.Start();
        _ = Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }

            var (status, body) = Answer(context.Request);
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    private (HttpStatusCode, JObject) Answer(HttpListenerRequest request)
    {
        if (request.Headers["Authorization"] != "Bearer " + (string)data["accessToken"]!)
            return Error(HttpStatusCode.Unauthorized, "InvalidAuthenticationToken", "Access token is invalid.");

        var path = request.Url!.AbsolutePath["/v1.0/".Length..].TrimEnd('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        var calendars = (JArray)data["calendars"]!;
        switch (path)
        {
            case ["me", "mailboxSettings", "timeZone"]:
                return (HttpStatusCode.OK, new JObject { ["value"] = data["timeZone"] });
            case ["me", "calendars"]:
                return Page(request, calendars.Select(c => (JToken)new JObject(((JObject)c).Properties().Where(p => p.Name != "events"))));
            case ["me", "calendars", var id, "calendarView"]:
                var calendar = calendars.FirstOrDefault(c => (string)c["id"]! == id);
                if (calendar == null)
                    return Error(HttpStatusCode.NotFound, "ErrorItemNotFound", "The specified object was not found in the store.");
                var from = Utc(request.QueryString["startDateTime"]);
                var to = Utc(request.QueryString["endDateTime"]);
                // Events are returned as stored, each with its own timeZone. Microsoft Graph
                // returns event times in UTC unless a Prefer outlook.timezone header asks
                // otherwise, and this stub ignores that header.
                return Page(request, ((JArray?)calendar["events"] ?? []).Where(e => Utc(e["start"]!) < to && Utc(e["end"]!) > from));
            default:
                return Error(HttpStatusCode.NotFound, "ResourceNotFound", "Resource not found.");
        }
    }

    /// <summary>One page of the values, with the link to the next page while there is one.</summary>
    private static (HttpStatusCode, JObject) Page(HttpListenerRequest request, IEnumerable<JToken> values)
    {
        var skip = int.TryParse(request.QueryString["$skip"], out var s) ? s : 0;
        var all = values.ToArray();
        var page = new JObject { ["value"] = new JArray(all.Skip(skip).Take(PageSize)) };
        if (skip + PageSize < all.Length)
        {
            var query = System.Web.HttpUtility.ParseQueryString(request.Url!.Query);
            query["$skip"] = (skip + PageSize).ToString(CultureInfo.InvariantCulture);
            page["@odata.nextLink"] = request.Url.GetLeftPart(UriPartial.Path) + "?" + query;
        }
        return (HttpStatusCode.OK, page);
    }

    private static DateTime Utc(string? text) =>
        DateTime.Parse(text ?? throw new ArgumentException("startDateTime and endDateTime are required"), CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

    /// <summary>An event time, a wall-clock time in its time zone, as UTC.</summary>
    private static DateTime Utc(JToken time) =>
        TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse((string)time["dateTime"]!, CultureInfo.InvariantCulture),
            TimeZoneInfo.FindSystemTimeZoneById((string?)time["timeZone"] ?? "UTC"));

    private static (HttpStatusCode, JObject) Error(HttpStatusCode status, string code, string message) =>
        (status, new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } });

    public void Dispose() => listener.Close();
}
