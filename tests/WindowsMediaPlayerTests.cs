using Plugins.Socket;
using Xunit;
using static Tests.TestHost;

namespace Tests;

public class WindowsMediaPlayerTests
{
    [Fact]
    public void Track_MediaPlayerWindow_LogsTheHiddenStrings_AndTheOtherRetrieversAnswer()
    {
        _ = Instance;
        DocumentSocketServer.DocumentCacheById[4501] = new BrowserMessage { Url = "https://media.example/song" };
        string? name = null;

        var log = Log(() => name = Instance.Track(Window("wmplayer", "Song", 4501, 12)).Document?.DocumentName);

        Assert.Contains("WindowsMediaPlayerRetreiver failed: The embedded string table is hidden", log);
        Assert.Contains("WindowsMediaPlayerLegacyRetreiver failed: The embedded string table is hidden", log);
        Assert.Equal("https://media.example/song", name);
    }
}
