/*
 * Registers the plugin's services. It builds one jump-list retriever and one title retriever,
 * which gets the plugin's assembly and content directories and the jump-list retriever. Both
 * instances are added as singletons.
 */
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle;

/// <summary>
/// CustomTitlePluginServiceConfigurator
/// </summary>
public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
{
    private readonly PluginContext pluginContext;

    /// <summary>
    /// CustomTitlePluginServiceConfigurator
    /// </summary>
    /// <param name="pluginContext"></param>
    public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
    {
        this.pluginContext = pluginContext;
    }

    /// <summary>
    /// ConfigureServices
    /// </summary>
    /// <param name="services"></param>
    public void ConfigureServices(IServiceCollection services)
    {
        var jumpListRecentFileRetriever = new JumpListRecentFileRetriever();
        var customTitleRetreiver = new CustomTitleRetreiver(pluginContext.AssemblyDir, pluginContext.ContentDir, jumpListRecentFileRetriever);

        services.AddSingleton(jumpListRecentFileRetriever);
        services.AddSingleton(customTitleRetreiver);
        // The same title retriever instance is also registered as IDocumentRetreiver. Resolving
        // either type yields the one object the plugin constructor receives and later disposes.
        services.AddSingleton<IDocumentRetreiver>(customTitleRetreiver);
    }
}
