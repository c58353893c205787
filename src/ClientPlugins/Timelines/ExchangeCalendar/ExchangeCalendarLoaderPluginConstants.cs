/*
 * Holds the identifiers under which this calendar source and timeline type are registered.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarLoaderPluginConstants
{
    public const string SourceTypeName = "ManicTime/ExchangeCalendar";
    public const string TimelineTypeName = "ManicTime/ExchangeCalendar";
}
