namespace ClientPlugins.Timelines.OutlookCalendar
{
    using ManicTime;
    using Microsoft.Extensions.DependencyInjection;

    public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<OutlookCalendarDayViewLoader>();
            // Both are singletons, so every resolve in one container shares one loader and one
            // fetcher.
            services.AddSingleton<OutlookCalendarActivityFetcher>();
        }
    }
}
