using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [PluginAttribute]
	public class GoogleCalendarPlugin
	{
		/// <summary>
		/// Resource key for the display name, not the name itself.
		/// </summary>
		private const string Name = "ManicTime.Plugin.GoogleCalendar.Name";

		/// <summary>
		/// Timeline and source type names share one value.
		/// </summary>
		public const string TimelineTypeName = "ManicTime/GoogleCalendar";

		public const string SourceTypeName = "ManicTime/GoogleCalendar";
	}
}
