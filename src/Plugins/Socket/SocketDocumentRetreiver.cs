/*
 * Adapts the socket server to IDocumentRetreiver. Construction creates the server, which replaces
 * the shared caches, and each lookup reads those static caches by process name and ID.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

public class SocketDocumentRetreiver : IDocumentRetreiver
{
    private DocumentSocketServer _webSocketServer;

    public SocketDocumentRetreiver()
    {
        _webSocketServer = new DocumentSocketServer();
    }

    public DocumentInfo GetDocument(ApplicationInfo application)
    {
        return DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
    }
}
