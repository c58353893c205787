namespace ClientPlugins.Timelines.OutlookCalendar;

using Finkit.ManicTime.Shared.Plugins;

[Plugin]
public class OutlookCalendarPlugin
{
    private const string ManicTimePluginOutlookcalendarName = "ManicTime.Plugin.OutlookCalendar.Name";
    /// <summary>
    /// Source and timeline type names are currently the same string.
    /// </summary>
    public const string SourceTypeName = "ManicTime/OutlookCalendar";
    public const string TimelineTypeName = "ManicTime/OutlookCalendar";
}
