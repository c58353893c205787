// Stand-in of the host program's own services that the calendar parts use: the registries that keep
// what a part registers, the timeline and entity factories that build from them, the translator and the
// protection of stored secrets.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.PluginManagement;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace Host;

public class TimelineRegistry : ITimelineTypeRegistry, ISourceTypeRegistry, ITimelineFactory, ITimelineEntityFactory
{
    public Dictionary<string, TimelineType> TimelineTypes { get; } = new();
    public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new();
    public Dictionary<string, Func<Activity>> EntityFactories { get; } = new();
    public Dictionary<string, SourceType> SourceTypes { get; } = new();
    public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> WizardFactories { get; } = new();
    public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
    public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();

    public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.Name] = timelineType;

    public void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline) => TimelineFactories[timelineTypeName] = createTimeline;

    public void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity) => EntityFactories[timelineTypeName] = createActivity;

    public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;

    public void RegisterAddTimelineViewModelFactory(string name, Func<WizardModel<TimelineEditorWizardState>> createViewModel) => WizardFactories[name] = createViewModel;

    public void RegisterDayViewLoader(string name, IDayViewLoader dayViewLoader) => DayViewLoaders[name] = dayViewLoader;

    public void RegisterActivityFetcher(string name, IActivityFetcher activityFetcher) => ActivityFetchers[name] = activityFetcher;

    public Timeline Create(string timelineTypeName, string genericTypeName) =>
        TimelineFactories.TryGetValue(timelineTypeName, out var create)
            ? create()
            : throw new KeyNotFoundException($"No timeline type {timelineTypeName} is registered.");

    public T Create<T>(Timeline timeline) where T : class =>
        typeof(T) == typeof(Activity) && EntityFactories.TryGetValue(timeline.TimelineType.Name, out var create)
            ? (T)(object)create()
            : Activator.CreateInstance<T>();
}

public class Translator : ITranslator
{
    /// <summary>The stand-in has no translations: a key stands for itself.</summary>
    public string GetTranslation(string pluginResourceKey) => pluginResourceKey;
}

/// <summary>
/// Stand-in of the host's protection of stored secrets. This host keeps no secret store: a stored
/// value is kept as it is, and Decrypt gives it back.
/// </summary>
public class ProtectedValues : IPE
{
    public string Decrypt(string protectedValue) => protectedValue;
}
