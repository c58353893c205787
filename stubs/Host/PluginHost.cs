// Stand-in of the host program's plug-in manager: it loads the parts of the plug-in assembly into one
// container, as the host does, and asks the registered objects for their work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Host;

public sealed class PluginHost : IDisposable
{
    private readonly ServiceProvider provider;

    /// <summary>What each part registered, by the part's configurator.</summary>
    public Dictionary<string, List<string>> Registered { get; } = new();

    /// <summary>The parts and plug-in classes that failed to load, with the reason.</summary>
    public Dictionary<string, string> Failed { get; } = new();

    public List<object> Plugins { get; } = new();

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
        services.AddSingleton(new GlobalAppSettings(new Dictionary<string, string>(options.Settings)
        {
            [GlobalAppSettings.DataDirSettingName] = options.DataDir
        }));

        var types = pluginAssembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false }).ToArray();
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

        provider = services.BuildServiceProvider();
        foreach (var type in types.Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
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

    private void Fail(Type type, Exception ex)
    {
        var reason = (ex is TargetInvocationException { InnerException: { } inner } ? inner : ex).Message;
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
