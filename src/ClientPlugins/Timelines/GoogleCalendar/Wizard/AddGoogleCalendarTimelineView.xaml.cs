/*
 * Code-behind for the wizard view that adds a calendar timeline; it only loads the XAML-defined
 * controls and adds no logic of its own.
 */
using Finkit.ManicTime.Client.Main.Views;
using System.Windows;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddGoogleCalendarTimelineView.xaml
    /// </summary>
    public partial class AddGoogleCalendarTimelineView : ViewControl
    {
        public AddGoogleCalendarTimelineView()
        {
            InitializeComponent();
        }
    }
}
