/*
 * Registers the loader and fetcher as singletons, so the container keeps one instance of each,
 * which is what the plugin constructor stores in its registries, while the wizard view model is
 * transient.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{
    using ClientPlugins.Timelines.OutlookCalendar.Wizard;
    using ManicTime;
    using Microsoft.Extensions.DependencyInjection;

    public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<OutlookCalendarDayViewLoader>();
            services.AddSingleton<OutlookCalendarActivityFetcher>();
            // Transient, so each wizard opening gets a fresh view model.
            services.AddTransient<AddOutlookCalendarSourceTimelineViewModel>();
        }
    }
}
