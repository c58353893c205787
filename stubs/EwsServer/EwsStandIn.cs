// Stand-in of an Exchange Web Services endpoint, on 127.0.0.1 over HTTPS with basic credentials: it
// answers FindItem on the calendar folder with the calendar items of a JSON data file that fall in the
// requested calendar view, and with an EWS error response for wrong credentials.
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace EwsServer;

public sealed class EwsStandIn : IAsyncDisposable
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace M = "http://schemas.microsoft.com/exchange/services/2006/messages";
    private static readonly XNamespace T = "http://schemas.microsoft.com/exchange/services/2006/types";

    private readonly JObject data;
    private readonly WebApplication app;

    /// <summary>The endpoint's address, to hand the calendar part as its setting.</summary>
    public string Address { get; }

    public EwsStandIn(string dataJson, int port, string certificatePem, string keyPem)
    {
        data = JObject.Parse(dataJson);
        Address = $"https://127.0.0.1:{port}/EWS/Exchange.asmx";
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port,
            listen => listen.UseHttps(X509Certificate2.CreateFromPemFile(certificatePem, keyPem))));
        app = builder.Build();
        app.MapPost("/EWS/Exchange.asmx", Answer);
        app.StartAsync().GetAwaiter().GetResult();
    }

    /// <summary>Completes when the process is asked to stop (Ctrl-C or SIGTERM).</summary>
    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    private async Task Answer(HttpContext context)
    {
        // Basic credentials are asked for, then checked.
        var authorization = context.Request.Headers.Authorization.ToString();
        if (!authorization.StartsWith("Basic "))
        {
            context.Response.StatusCode = 401;
            context.Response.Headers.WWWAuthenticate = "Basic realm=\"EWS\"";
            return;
        }

        var request = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
        var findItem = request.Descendants(M + "FindItem").Single();
        var view = findItem.Element(M + "CalendarView")!;
        var folder = findItem.Descendants(T + "DistinguishedFolderId").Single();
        var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization["Basic ".Length..]));
        // Wrong credentials get HTTP 200 with an ErrorAccessDenied message in this stub, whereas a
        // real Exchange server refuses them with HTTP 401 before any EWS response.
        var message = credentials != (string)data["userName"]! + ":" + (string)data["password"]!
            ? Error("ErrorAccessDenied", "The user name or password is incorrect.")
            : (string?)folder.Attribute("Id") != "calendar"
                ? Error("ErrorFolderNotFound", "The specified folder could not be found in the store.")
                : Items(DateTime.Parse(view.Attribute("StartDate")!.Value).ToUniversalTime(),
                    DateTime.Parse(view.Attribute("EndDate")!.Value).ToUniversalTime(),
                    (int?)view.Attribute("MaxEntriesReturned") ?? int.MaxValue);

        var response = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
            new XElement(Soap + "Body",
                new XElement(M + "FindItemResponse", new XAttribute(XNamespace.Xmlns + "m", M), new XAttribute(XNamespace.Xmlns + "t", T),
                    new XElement(M + "ResponseMessages", message)))));
        context.Response.ContentType = "text/xml; charset=utf-8";
        await context.Response.WriteAsync(response.ToString(SaveOptions.DisableFormatting));
    }

    private XElement Items(DateTime start, DateTime end, int maxEntries)
    {
        // The stub ignores the requested ItemShape and always sends the same fields. Real EWS
        // honours BaseShape; for example, IdOnly returns only ItemId.
        var items = ((JArray)data["items"]!)
            .Where(i => Utc(i["start"]!) < end && Utc(i["end"]!) > start)
            .Take(maxEntries)
            .Select(i => new XElement(T + "CalendarItem",
                new XElement(T + "ItemId", new XAttribute("Id", (string)i["id"]!)),
                new XElement(T + "Subject", (string?)i["subject"]),
                i["categories"] is JArray categories ? new XElement(T + "Categories", categories.Select(c => new XElement(T + "String", (string?)c))) : null,
                new XElement(T + "Start", Utc(i["start"]!).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'")),
                new XElement(T + "End", Utc(i["end"]!).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'")),
                new XElement(T + "IsAllDayEvent", (bool?)i["isAllDayEvent"] == true ? "true" : "false"),
                new XElement(T + "Location", (string?)i["location"])))
            .ToArray();
        return new XElement(M + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
            new XElement(M + "ResponseCode", "NoError"),
            new XElement(M + "RootFolder", new XElement(T + "Items", items)));
    }

    private static DateTime Utc(JToken time) => DateTime.Parse((string)time!, null, System.Globalization.DateTimeStyles.AdjustToUniversal);

    private static XElement Error(string code, string text) =>
        new(M + "FindItemResponseMessage", new XAttribute("ResponseClass", "Error"),
            new XElement(M + "MessageText", text), new XElement(M + "ResponseCode", code));

    public ValueTask DisposeAsync() => app.DisposeAsync();
}
