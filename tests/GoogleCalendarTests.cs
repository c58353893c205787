using Xunit;
using static Tests.TestHost;

namespace Tests;

public class GoogleCalendarTests
{
    [Fact]
    public void Load_GooglePartFailsOnTheHiddenStrings_AndTheOtherPartsLoad()
    {
        Assert.Equal("The embedded string table is hidden and cannot be read.",
            Instance.Failed["ClientPlugins.Timelines.GoogleCalendar.GoogleCalendarPluginServiceConfigurator"]);
        Assert.DoesNotContain("ManicTime/GoogleCalendar", Instance.Registry.TimelineTypes.Keys);
        Assert.Contains("ManicTime/ExchangeCalendar", Instance.Registry.TimelineTypes.Keys);
        Assert.Contains(Instance.Plugins, p => p is ClientPlugins.Timelines.OutlookCalendar.OutlookCalendarPlugin);
    }
}
