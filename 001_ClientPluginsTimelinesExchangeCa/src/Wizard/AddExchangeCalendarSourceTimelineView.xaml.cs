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
		// Loads the XAML, which declares no content, so the layout comes from elsewhere.
		InitializeComponent();
	}
}
