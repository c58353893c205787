/*
 * Wires the Outlook calendar timeline and its source type into the host; all registration runs in
 * the plugin's constructor. The timeline type allows multiple instances, and its default name is
 * translated through a callback. Factories let the host create empty OutlookCalendarTimeline and
 * SingleGroupActivity objects on demand. The injected wizard view model factory and day view
 * loader are attached under the source type name, and the activity fetcher under the timeline type
 * name; both names hold the same string.
 */
namespace ClientPlugins.Timelines.OutlookCalendar;

using System;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.PluginManagement;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

[Plugin]
public class OutlookCalendarPlugin
{
    private const string ManicTimePluginOutlookcalendarName = "ManicTime.Plugin.OutlookCalendar.Name";
    public const string SourceTypeName = "ManicTime/OutlookCalendar";
    public const string TimelineTypeName = "ManicTime/OutlookCalendar";

    public OutlookCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, OutlookCalendarDayViewLoader loader,
        Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel, OutlookCalendarActivityFetcher activityFetcher)
    {
        // This single instance is captured by the timeline factory below, so every timeline it
        // creates refers to the same registered type.
        TimelineType timelineType = new TimelineType(
                name: TimelineTypeName,
                getDefaultDisplayName: () => translator.GetTranslation(ManicTimePluginOutlookcalendarName),
                pluginSpec: pluginContext.Spec)
            .WithAllowMultipleInstances();
        timelineTypeRegistry.RegisterTimeline(timelineType);
        // The factory passes null as the generic type name and takes each timeline's default
        // display name from its timeline type.
        timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () =>
            new OutlookCalendarTimeline(timelineType, TimelineTypeName, null, timeline => timeline.TimelineType.GetDefaultDisplayName()));
        timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());

        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(name: SourceTypeName, createAddOutlookCalendarSourceTimelineViewModel);
        sourceTypeRegistry.RegisterDayViewLoader(name: SourceTypeName, dayViewLoader: loader);
        // As in the other calendar parts, the fetcher is keyed by the timeline type name.
        sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, activityFetcher);
        // The display name and description are passed as callbacks, so translation happens when
        // they are asked for rather than at registration.
        sourceTypeRegistry.RegisterSourceType(new SourceType(name: SourceTypeName,
                getDisplayName: () => translator.GetTranslation(pluginResourceKey: "timeline.type.outlook.name"), sortIndex: 7)
            .WithHelpTopic(helpTopic: WebTopics.HelpAddOutlookTimeline)
            .WithGetDescription(getDescription: () => translator.GetTranslation(pluginResourceKey: "timeline.type.outlook.description")));
    }
}
