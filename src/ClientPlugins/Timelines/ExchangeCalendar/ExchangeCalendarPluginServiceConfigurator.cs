/*
 * Registers the Exchange calendar plugin's services with the dependency injection container,
 * adding each as a singleton except the source-timeline wizard view model.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<ExchangeCalendarActivityFetcher>();
        services.AddSingleton<Office365CalendarService>();
        // Transient, so every resolution creates a fresh wizard view model instead of reusing one
        // shared instance.
        services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
        services.AddSingleton<ExchangeCalendarDayViewLoader>();

        services.AddSingleton<DataAccessApi>();
        services.AddSingleton<Office365Authentication>();
        services.AddSingleton<Office365Credentials>();
    }
}
