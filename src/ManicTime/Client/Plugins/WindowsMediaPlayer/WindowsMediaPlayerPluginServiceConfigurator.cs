using System.Diagnostics.CodeAnalysis;
using ManicTime.Client.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime.Client.Plugins.WindowsMediaPlayer;

[ExcludeFromCodeCoverage]
public class WindowsMediaPlayerPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        // Both retrievers are registered under the same interface, and their version checks (below
        // 10 and 10 or above) keep them from both matching one application.
        services.AddSingleton<IDocumentRetreiver, WindowsMediaPlayerRetreiver>();
        services.AddSingleton<IDocumentRetreiver, WindowsMediaPlayerLegacyRetreiver>();
    }
}
