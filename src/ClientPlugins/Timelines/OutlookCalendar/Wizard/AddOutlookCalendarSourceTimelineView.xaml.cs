/*
 * Code-behind for the wizard view; its only job is loading the content defined in its markup.
 */
namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    using Finkit.ManicTime.Client.Main.Views;

    public partial class AddOutlookCalendarSourceTimelineView : ViewControl
    {
        public AddOutlookCalendarSourceTimelineView()
        {
            this.InitializeComponent();
        }
    }
}
