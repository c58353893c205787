using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

/// <summary>
/// AddExchangeCalendarSourceTimelineView.xaml
/// </summary>
public partial class AddExchangeCalendarSourceTimelineView : ViewControl
{
	/// <summary>
	/// AddExchangeCalendarSourceTimelineView.xaml
	/// </summary>
	public AddExchangeCalendarSourceTimelineView()
	{
		// Loads the XAML: the name, interval, sign-in button and calendar list bound to the view model.
		InitializeComponent();
	}
}
