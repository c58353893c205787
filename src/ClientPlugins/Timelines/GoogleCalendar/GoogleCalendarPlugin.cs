/*
 * Registers the Google Calendar timeline and source types with the host registries, all inside the
 * plugin's constructor. The timeline type allows multiple instances, and its factories create
 * GoogleCalendarTimeline objects and SingleGroupActivity entities. The source type registry gets
 * the add-timeline view model factory, the day view loader, the activity fetcher and the source
 * type with its translated name, description, help topic and sort index 8.
 */
using System;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.PluginManagement;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
	public class GoogleCalendarPlugin
	{
		/// <summary>
		/// Resource key passed to the translator for the timeline type's default display name.
		/// </summary>
		private const string Name = "ManicTime.Plugin.GoogleCalendar.Name";

		/// <summary>
		/// Holds the same string as SourceTypeName, so entries keyed by either name match.
		/// </summary>
		public const string TimelineTypeName = "ManicTime/GoogleCalendar";

		public const string SourceTypeName = "ManicTime/GoogleCalendar";

		public GoogleCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry,
			ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, GoogleCalendarDayViewLoader loader,
			Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel, GoogleCalendarActivityFetcher activityFetcher)
		{
			TimelineType timelineType = new TimelineType(
					name: TimelineTypeName,
					getDefaultDisplayName: () => translator.GetTranslation(Name),
					pluginSpec: pluginContext.Spec)
				.WithAllowMultipleInstances();
			timelineTypeRegistry.RegisterTimeline(timelineType);
			timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () =>
				new GoogleCalendarTimeline(timelineType, TimelineTypeName, null, timeline => timeline.TimelineType.GetDefaultDisplayName()));
			timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());

			// The Func itself is registered, so every request builds a new view model from the
			// container.
			sourceTypeRegistry.RegisterAddTimelineViewModelFactory(name: SourceTypeName, createAddGoogleCalendarTimelineViewModel);
			sourceTypeRegistry.RegisterDayViewLoader(name: SourceTypeName, dayViewLoader: loader);
			// As in the other calendar parts, the fetcher is keyed by the timeline type name.
			sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, activityFetcher);
			sourceTypeRegistry.RegisterSourceType(new SourceType(name: SourceTypeName,
					getDisplayName: () => translator.GetTranslation(pluginResourceKey: "timeline.type.google.name"), sortIndex: 8)
				.WithHelpTopic(helpTopic: WebTopics.HelpAddGoogleTimeline)
				.WithGetDescription(getDescription: () => translator.GetTranslation(pluginResourceKey: "timeline.type.google.description")));
		}
	}
}
