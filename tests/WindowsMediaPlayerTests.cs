using Xunit;
using static Tests.TestHost;

namespace Tests;

public class WindowsMediaPlayerTests
{
    [Fact]
    public void Track_MediaPlayerWindow_LogsTheHiddenStrings_AndTheOtherRetrieversAnswer()
    {
        CustomTitleTests.SetRules("wmplayer|^(.*) - Media Player$");
        string? name = null;

        var log = Log(() => name = Instance.Track(Window("wmplayer", "Song - Media Player", 4501, 12)).Document?.DocumentName);

        Assert.Contains("WindowsMediaPlayerRetreiver failed: The embedded string table is hidden", log);
        Assert.Contains("WindowsMediaPlayerLegacyRetreiver failed: The embedded string table is hidden", log);
        Assert.Equal("Song", name);
    }
}
