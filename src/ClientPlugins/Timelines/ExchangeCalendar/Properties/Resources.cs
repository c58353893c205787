/*
 * Looks up the part's localized strings by name through one shared ResourceManager, which reads
 * the embedded resources of this assembly.
 */
using System.Resources;

namespace ClientPlugins.Timelines.ExchangeCalendar.Properties;

/// <summary>The part's resource strings, from Resources.resx.</summary>
internal static class Resources
{
    private static readonly ResourceManager ResourceManager = new("ClientPlugins.Timelines.ExchangeCalendar.Properties.Resources", typeof(Resources).Assembly);

    internal static string CalendarGroupName => ResourceManager.GetString(nameof(CalendarGroupName))!;
}
