/*
 * Adds the plugin's services to the container: the calendar service is built at once from the
 * plugin's content directory, the importer, loader and fetcher are container-built singletons, and
 * the wizard view model is transient.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using ManicTime;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarPluginServiceConfigurator : IServiceConfigurator
	{
		private readonly PluginContext pluginContext;

		public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
		{
			this.pluginContext = pluginContext;
		}

		public void ConfigureServices(IServiceCollection services)
		{
			// This one instance, created at configuration time, is shared by every consumer.
			services.AddSingleton(new GoogleCalendarService(pluginContext.ContentDir));
			services.AddSingleton<GoogleCalendarImporter>();
			services.AddSingleton<GoogleCalendarDayViewLoader>();
			services.AddSingleton<GoogleCalendarActivityFetcher>();
			// Transient, so each wizard opening gets a fresh view model.
			services.AddTransient<AddGoogleCalendarTimelineViewModel>();
		}
	}
}
