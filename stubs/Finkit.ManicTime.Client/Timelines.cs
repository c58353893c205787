// Stand-in of the host SDK's timeline model: timelines with their property bag, activities and groups,
// the registries that a calendar part registers its types into, the factories the host builds them
// with, and day-view loading and activity fetching.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        private readonly Func<string> getDefaultDisplayName;

        public TimelineType(string name, Func<string> getDefaultDisplayName, PluginSpec? pluginSpec)
        {
            Name = name;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public string Name { get; }

        public string GetDefaultDisplayName() => getDefaultDisplayName();

        public TimelineType WithAllowMultipleInstances() => this;
    }

    /// <summary>A timeline; a part keeps its settings in the property bag, which the host saves with it.</summary>
    public class Timeline
    {
        public Timeline(TimelineType timelineType, string? typeName, string? genericTypeName, Func<Timeline, string>? getDefaultDisplayName) =>
            TimelineType = timelineType;

        public TimelineType TimelineType { get; }
        public IDictionary<string, object?> Properties { get; } = new ConcurrentDictionary<string, object?>();
        public string? DisplayName { get; set; }
        public string? SourceTypeName { get; set; }
        public string? SourceAddress { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public object? Timestamp { get; set; }

        /// <summary>The property's value as T (a value read from a saved timeline is converted), or default.</summary>
        public T GetPropertyValueOrDefault<T>(string name) =>
            Properties.TryGetValue(name, out var value) && value != null
                ? value is T typed ? typed : JToken.FromObject(value).ToObject<T>()!
                : default!;
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline);
        void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity);
    }
}

namespace Finkit.ManicTime.Plugins.Helpers
{
    public static class TimelineExtensions
    {
        /// <summary>The timeline as the part's own timeline class.</summary>
        public static T GetPluginTimeline<T>(this Timeline timeline) where T : Timeline => (T)timeline;
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string? GroupId { get; set; } = Guid.NewGuid().ToString();
        public string? DisplayName { get; set; }
        public string? DisplayKey { get; set; }
        public string? SourceId { get; set; }
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    using Finkit.ManicTime.Plugins.Groups;

    public class Activity
    {
        public string? SourceId { get; set; }
        public string? DisplayName { get; set; }
        public string? DetailsDescription { get; set; }
        public string? TooltipDescription { get; set; }
        public Group? Group { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public bool IsActive { get; set; } = true;
    }

    /// <summary>An activity that belongs to exactly one group.</summary>
    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Plugins
{
    using Finkit.ManicTime.Plugins.Groups;

    /// <summary>Creates a timeline's activities and groups, as the timeline's type registered them.</summary>
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }

    /// <summary>The host's protection of secrets that a timeline stores, such as a saved password.</summary>
    public interface IPE
    {
        string Decrypt(string protectedValue);
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public interface ITimelineFactory
    {
        /// <summary>A new timeline of the registered timeline type.</summary>
        Timeline Create(string timelineTypeName, string genericTypeName);
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object? tag) => Activities = activities;

        public Activity[] Activities { get; }
    }

    /// <summary>Loads the activities that a day view shows for the given timelines.</summary>
    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object?> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception?> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public enum DefaultNodeBehavior
    {
        Include
    }

    /// <summary>Gives a timeline's activities for a range of days (day numbers, as DateOnly.DayNumber).</summary>
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string? query, DefaultNodeBehavior defaultNodeBehavior);
    }
}

namespace Finkit.ManicTime.Client
{
    public interface ITranslator
    {
        string GetTranslation(string pluginResourceKey);
    }
}

namespace Finkit.ManicTime.Client.PluginManagement
{
    public class SourceType
    {
        public SourceType(string name, Func<string> getDisplayName, int sortIndex) => Name = name;

        public string Name { get; }

        public SourceType WithHelpTopic(string helpTopic) => this;

        public SourceType WithIcon32Path(string icon32Path) => this;

        public SourceType WithGetDescription(Func<string> getDescription) => this;
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterAddTimelineViewModelFactory(string name, Func<WizardModel<TimelineEditorWizardState>> createViewModel);
        void RegisterDayViewLoader(string name, IDayViewLoader dayViewLoader);
        void RegisterActivityFetcher(string name, IActivityFetcher activityFetcher);
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    /// <summary>Sends a changed timeline to the host's store.</summary>
    public class TimelinesMessageClient
    {
        private readonly ConcurrentDictionary<Timeline, long> saved = new();

        /// <summary>Saves the timeline and answers it with its new timestamp.</summary>
        public System.Threading.Tasks.Task<object> SaveTimeline(Timeline timeline, System.Threading.CancellationToken cancellationToken)
        {
            timeline.Timestamp = saved.AddOrUpdate(timeline, 1, (_, version) => version + 1);
            return System.Threading.Tasks.Task.FromResult<object>(timeline);
        }
    }
}
