// Stand-in of the host program's plug-in manager: it loads the parts of the plug-in assembly into one
// container, as the host does, and asks the registered objects for their work.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System;
using Finkit.ManicTime.Client.PluginManagement;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Host;

public sealed class PluginHost : IDisposable
{
    private readonly ServiceProvider provider;

    /// <summary>What each part registered, by the part's configurator.</summary>
    public Dictionary<string, List<string>> Registered { get; } = new();

    /// <summary>The parts and plug-in classes that failed to load, with the reason.</summary>
    public Dictionary<string, string> Failed { get; } = new();

    public List<object> Plugins { get; } = new();

    public TimelineRegistry Registry { get; } = new();

    public IServiceProvider Services => provider;

    public PluginHost(Assembly pluginAssembly, HostOptions options)
    {
        var context = new PluginContext
        {
            AssemblyDir = Path.GetDirectoryName(pluginAssembly.Location) ?? "",
            ContentDir = options.ContentDir
        };
        IServiceCollection services = new ServiceCollection();
        services.AddSingleton(context);
        services.AddLogging();
        services.AddSingleton(Registry);
        services.AddSingleton<ITimelineTypeRegistry>(Registry);
        services.AddSingleton<ISourceTypeRegistry>(Registry);
        services.AddSingleton<ITimelineFactory>(Registry);
        services.AddSingleton<ITimelineEntityFactory>(Registry);
        services.AddSingleton<ITranslator, Translator>();
        services.AddSingleton<IPE, ProtectedValues>();
        services.AddSingleton<TimelinesMessageClient>();
        services.AddSingleton(new GlobalAppSettings(new Dictionary<string, string>(options.Settings)
        {
            [GlobalAppSettings.DataDirSettingName] = options.DataDir
        }));

        var types = LoadableTypes(pluginAssembly).Where(t => t is { IsClass: true, IsAbstract: false }).ToArray();
        foreach (var type in types.Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t)))
        {
            try
            {
                var configurator = (IServiceConfigurator)(type.GetConstructor([typeof(PluginContext)]) is { } withContext
                    ? withContext.Invoke([context])
                    : Activator.CreateInstance(type)!);
                // A part's registrations join the container only when all of them succeeded.
                var part = new ServiceCollection();
                configurator.ConfigureServices(part);
                foreach (var descriptor in part)
                    services.Add(descriptor);
                Registered[type.FullName!] = part.Select(d => d.ServiceType.Name + ": " + ImplementationName(d)).ToList();
            }
            catch (Exception ex)
            {
                Fail(type, ex);
            }
        }

        var pluginTypes = types.Where(t => t.GetCustomAttribute<PluginAttribute>() != null).ToArray();
        // A plug-in class may ask for a factory, Func<T>, of any registered T.
        foreach (var factory in pluginTypes.SelectMany(t => t.GetConstructors()).SelectMany(c => c.GetParameters())
                     .Select(p => p.ParameterType).Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Func<>)).Distinct())
        {
            var create = typeof(PluginHost).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Static)!.MakeGenericMethod(factory.GetGenericArguments());
            services.AddSingleton(factory, sp => create.Invoke(null, [sp])!);
        }

        provider = services.BuildServiceProvider();
        foreach (var type in pluginTypes)
        {
            try
            {
                Plugins.Add(ActivatorUtilities.CreateInstance(provider, type));
            }
            catch (Exception ex)
            {
                Fail(type, ex);
            }
        }
    }

    /// <summary>The assembly's types; those that need a framework this machine lacks (WPF views) are left out.</summary>
    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.OfType<Type>();
        }
    }

    private static Func<T> Factory<T>(IServiceProvider services) where T : notnull => services.GetRequiredService<T>;

    private void Fail(Type type, Exception ex)
    {
        var reason = ex.GetBaseException().Message;
        Failed[type.FullName!] = reason;
        ApplicationLog.WriteError("{0} failed to load: {1}", type.FullName!, reason);
    }

    private static string ImplementationName(ServiceDescriptor d) =>
        (d.ImplementationType ?? d.ImplementationInstance?.GetType())?.Name ?? "factory";

    /// <summary>
    /// The first document that the retrievers give for the window, asked in their call order, and the
    /// first status that the status providers give. A retriever that throws is logged and skipped.
    /// </summary>
    public (DocumentInfo? Document, ApplicationStatus? Status) Track(ApplicationInfo application)
    {
        DocumentInfo? document = null;
        var retrievers = provider.GetServices<IDocumentRetreiver>()
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);
        foreach (var retriever in retrievers)
        {
            document = Ask(retriever, () => retriever.GetDocument(application));
            if (document != null)
                break;
        }

        var process = new ActiveProcess { ProcessName = application.ProcessName, ProcessId = application.ProcessId };
        var status = provider.GetServices<IApplicationStatusProvider>()
            .Select(p => Ask(p, () => p.GetApplicationStatus(process, application.WindowHandle)))
            .FirstOrDefault(s => s != null);
        return (document, status);
    }

    private static T? Ask<T>(object service, Func<T?> ask)
    {
        try
        {
            return ask();
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError("{0} failed: {1}", service.GetType().Name, ex.GetBaseException().Message);
            return default;
        }
    }

    /// <summary>A timeline of a registered type, built by its factory from a JSON file of its properties.</summary>
    public Timeline LoadTimeline(string path)
    {
        var json = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })!;
        var type = (string)json["TimelineType"]!;
        var timeline = Registry.Create(type, type);
        timeline.SourceTypeName = (string?)json["SourceTypeName"] ?? type;
        timeline.DisplayName = (string?)json["DisplayName"] ?? Path.GetFileNameWithoutExtension(path);
        foreach (var (name, value) in (JObject?)json["Properties"] ?? new JObject())
            timeline.Properties[name] = value is JValue plain ? plain.Value : value;
        return timeline;
    }

    /// <summary>What the timeline's day-view loader gives for the days, or the error it reports.</summary>
    public (Activity[] Activities, Exception? Error) DayView(Timeline timeline, int fromDay, int toDay)
    {
        var shift = Services.GetRequiredService<GlobalAppSettings>().GetSnapshot().GetDayStartShift();
        var done = new TaskCompletionSource<(Activity[], Exception?)>();
        Registry.DayViewLoaders[timeline.SourceTypeName!].BeginLoad(new Dictionary<Timeline, object?> { [timeline] = null },
            fromDay.AsStartDateTime(shift), toDay.AsEndDateTime(shift),
            (results, error) => done.TrySetResult((results?.GetValueOrDefault(timeline)?.Activities ?? [], error)));
        return done.Task.WaitAsync(TimeSpan.FromMinutes(2)).Result;
    }

    /// <summary>What the timeline's activity fetcher gives for the days, up to the error it throws.</summary>
    public (Activity[] Activities, Exception? Error) Fetch(Timeline timeline, int fromDay, int toDay)
    {
        var activities = new List<Activity>();
        try
        {
            activities.AddRange(Registry.ActivityFetchers[timeline.TimelineType.Name].Enumerate(timeline, fromDay, toDay, null, DefaultNodeBehavior.Include));
            return (activities.ToArray(), null);
        }
        catch (Exception ex)
        {
            return (activities.ToArray(), ex);
        }
    }

    public void Dispose()
    {
        foreach (var plugin in Plugins.OfType<IDisposable>())
            plugin.Dispose();
        provider.Dispose();
    }
}

public class HostOptions
{
    public string DataDir { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Host");

    public string ContentDir { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Host");

    /// <summary>Named settings, as given with --set name=value.</summary>
    public Dictionary<string, string> Settings { get; } = new();
}
