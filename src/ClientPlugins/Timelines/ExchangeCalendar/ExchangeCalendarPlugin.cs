/*
 * Nothing runs after construction; the constructor does all its work by handing registries the
 * objects and lambdas they need. Timeline-level registrations share one TimelineType instance,
 * which the timeline factory also captures, so each timeline it creates points back to that
 * registered type and its translated default name.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.PluginManagement;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using System;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Registers the calendar timeline type, its factories, the add-timeline wizard, the day-view
    /// loader and the activity fetcher with the host.
    /// </summary>
    [Plugin]
    public class ExchangeCalendarPlugin
    {
        /// <summary>
        /// A translation key, not display text. The lambda below sends it to the translator on each
        /// call.
        /// </summary>
        private const string exchangeCalendarPluginName = "ManicTime.Plugin.ExchangeCalendar.Name";

        /// <summary>
        /// The wizard view model arrives as a factory, so the registry gets something it can call
        /// to make new view models, not a single shared one.
        /// </summary>
        public ExchangeCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext,
            ExchangeCalendarDayViewLoader loader,
            Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel, ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher)
        {
            // Multiple instances are allowed, so a user can add several calendar timelines.
            TimelineType timelineType = new TimelineType(
                    name: ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    getDefaultDisplayName: () => translator.GetTranslation(exchangeCalendarPluginName),
                    pluginSpec: pluginContext.Spec)
                .WithAllowMultipleInstances();
            timelineTypeRegistry.RegisterTimeline(timelineType);

            // Each call makes a new timeline. Its default display name goes through its
            // TimelineType, which ends at the translator lookup of the plugin name key.
            timelineTypeRegistry.RegisterTimelineFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () =>
                new ExchangeCalendarTimeline(timelineType: timelineType, typeName: ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    genericTypeName: null, getDefaultDisplayName: timeline => timeline.TimelineType.GetDefaultDisplayName()));
            // Entities are single-group activities, which match the Activity objects that the
            // importer produces.
            timelineTypeRegistry.RegisterTimelineEntityFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new SingleGroupActivity());

            // The factory delegate itself is registered, so this line creates no view model.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(name: ExchangeCalendarLoaderPluginConstants.SourceTypeName, createAddExchangeCalendarSourceTimelineViewModel);
            // One loader instance is registered, so the same object serves every timeline of this
            // source type.
            sourceTypeRegistry.RegisterDayViewLoader(name: ExchangeCalendarLoaderPluginConstants.SourceTypeName, dayViewLoader: loader);
            // The fetcher is keyed by the timeline type name, while the other source registrations
            // use the source type name.
            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, exchangeCalendarActivityFetcher);
            // The name and description are lambdas, so their translations are looked up when they
            // are called, not once here. The icon path is a WPF pack URI into this assembly's
            // Resources folder.
            sourceTypeRegistry.RegisterSourceType(new SourceType(name: ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                    getDisplayName: () => translator.GetTranslation(pluginResourceKey: "timeline.type.exchange365.name"), sortIndex: 6)
                .WithHelpTopic(helpTopic: WebTopics.HelpAddExchangeTimeline)
                .WithIcon32Path(icon32Path: "pack://application:,,,/ExchangeCalendar;component/Resources/ExchangeCalendarIcon.png")
                .WithGetDescription(getDescription: () => translator.GetTranslation(pluginResourceKey: "timeline.type.exchange365.description")));
        }
    }
}
