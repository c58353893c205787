using System;
using System.Net;
using Finkit.ManicTime.Shared.Logging;
using WebSocketSharp.Server;

namespace Plugins.Socket;

public partial class DocumentSocketServer
{
    /// <summary>The browser extension connects to ws://127.0.0.1:{Port}{ServicePath}.</summary>
    public const int Port = 8739;

    public const string ServicePath = "/document";

    /// <summary>
    /// Starts the WebSocket server that the browser extension sends its titles to, and starts it again
    /// on a later call when it is not listening, for example because the port was taken.
    /// </summary>
    private void StartListening()
    {
        lock (this)
        {
            if (_server?.IsListening == true)
                return;

            try
            {
                _port = Port;
                _server = new WebSocketServer(IPAddress.Loopback, _port);
                _server.AddWebSocketService<DocumentExtension>(ServicePath);
                _server.Start();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }
    }
}
