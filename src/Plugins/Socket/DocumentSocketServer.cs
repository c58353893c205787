/*
 * Receives browser JSON messages over a WebSocket and keeps the latest one per process in two
 * static caches with one-minute sliding expiration. One cache is keyed by process ID and the other
 * by lowercased process name. DocumentExtension fills the caches. GetDocument and IsPrivate read
 * them through GetData, which tries the ID first and then the name. GetDocument builds a
 * DocumentInfo and treats an untyped message as a website at its Url.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;
using System.Collections.Generic;
using System.Timers;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket;

public partial class DocumentSocketServer
{
    private int _port;

    private WebSocketServer _server;

    /// <summary>
    /// Static so the WebSocket behaviour and the static readers share them; each constructor call
    /// replaces both caches.
    /// </summary>
    public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }

    public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }

    public DocumentSocketServer()
    {
        int? capacity = null;
        TimeSpan? slidingExpiration = TimeSpan.FromMinutes(1);

        DocumentCacheById = new LruCache<int?, BrowserMessage>(capacity, slidingExpiration, capacity);
        DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(capacity, slidingExpiration, capacity);

        StartListening();

        // Repeats StartListening every 10 seconds after the first call above, because AutoReset is
        // true.
        Timer timer = new Timer
        {
            AutoReset = true,
            Interval = 10 * 1000 // Interval specified in miliseconds
        };
        timer.Elapsed += (sender, e) => StartListening();
        timer.Start();
    }

    public static DocumentInfo GetDocument(string processName, int? processId)
    {
        BrowserMessage data = GetData(processName, processId);
        if (data == null)
        {
            return null;
        }

        return GetDocument(data);
    }

    private static DocumentInfo GetDocument(BrowserMessage message)
    {
        // The fallback rewrites the cached message itself to a website at its Url and recurses
        // once, so later lookups of that message take the typed path directly.
        if (message.DocumentType == null)
        {
            return GetFallbackDocument(message);
        }

        string documentType = message.DocumentType;

        // A sent name wins; a website whose Document does not parse as a URI yields no name, so no
        // DocumentInfo is returned.
        string documentName = message.DocumentName ?? GetDocumentName(message.Document, documentType);
        if (documentName == null)
        {
            return null;
        }

        // The group can still be null, for example when a sent website name does not parse as a
        // URI.
        string documentGroup = message.DocumentGroup ?? GetDocumentGroup(documentName, documentType);

        return new DocumentInfo { DocumentGroupName = documentGroup, DocumentName = documentName, DocumentType = documentType, Title = message.Title };
    }

    private static DocumentInfo GetFallbackDocument(BrowserMessage message)
    {
        message.Document = message.Url;
        message.DocumentType = DocumentType.Website;
        return GetDocument(message);
    }

    private static string GetDocumentName(string document, string documentType)
    {
        if (documentType == DocumentType.Website)
        {
            Uri uri = UriParserHelper.TryParse(document);

            if (uri == null)
            {
                return null;
            }

            return uri.ToString();
        }
        else
        {
            return document;
        }
    }

    private static string GetDocumentGroup(string documentName, string documentType)
    {
        if (documentType == DocumentType.Website)
        {
            Uri uri = UriParserHelper.TryParse(documentName);
            if (uri == null)
            {
                return null;
            }

            return uri.Host;
        }
        else if (documentType == DocumentType.Document)
        {
            // For a file the group is its file name, for example docs/report.pdf gives report.pdf.
            return System.IO.Path.GetFileName(documentName);
        }
        else
        {
            return documentName;
        }
    }

    public static bool? IsPrivate(string processName, int? processId)
    {
        BrowserMessage data = GetData(processName, processId);
        // Null when nothing is cached for the process or the message had no IsPrivate.
        return data?.IsPrivate;
    }

    private static BrowserMessage GetData(string processName, int? processId)
    {
        var data = DocumentCacheById.GetValueOrDefault(processId);
        if (data == null)
        {
            // The name is lowercased to match how OnMessage stores names, and a mapped name
            // replaces it, so com.vivaldi.vivaldi looks up helium.exe; processName must be
            // non-null to get here.
            data = DocumentCacheByProcessName.GetValueOrDefault((_mapProcessNames.GetValueOrDefault(processName.ToLower())?.ToLower()) ?? processName.ToLower());
        }

        return data;
    }

    /// <summary>
    /// Keys are lowercase to match the lowercased lookup; all five entries share one target.
    /// </summary>
    public static Dictionary<string, string> _mapProcessNames = new Dictionary<string, string>
    {
        { "com.nightly.helium", "helium.exe" },
        { "com.morphick.brave_browser", "helium.exe" },
        { "com.vivaldi.vivaldi", "helium.exe" },
        { "bra.dev.browser", "helium.exe" },
        { "cent.cent.browser", "helium.exe" },
    };

}

public class DocumentExtension : WebSocketBehavior
{
    public DocumentExtension()
    {
        // Makes websocket-sharp ignore the extensions the client requests in the handshake.
        IgnoreExtensions = true;
    }

    protected override void OnMessage(MessageEventArgs e)
    {
        BrowserMessage data = Newtonsoft.Json.JsonConvert.DeserializeObject<BrowserMessage>(e.Data);

        // Each message overwrites the previous one under its key. A message with an ID is stored
        // only under that ID, so name lookups never find it. Without an ID, ProcessName must be
        // non-null.
        if (data.ProcessId.HasValue)
        {
            DocumentSocketServer.DocumentCacheById[data.ProcessId.Value] = data;
        }
        else
        {
            DocumentSocketServer.DocumentCacheByProcessName[data.ProcessName.ToLower()] = data;
        }
    }

    protected override void OnOpen()
    {
    }

    protected override void OnClose(CloseEventArgs e)
    {
    }

    protected override void OnError(ErrorEventArgs e)
    {
    }
}
