/*
 * A bindable item that pairs an OutlookCalendarFolder with a checked flag. Both setters raise
 * PropertyChanged only when the new value differs from the stored one.
 */
namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    using System.ComponentModel;

    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool isChecked;
        private OutlookCalendarFolder outlookCalendarFolder;

        public bool IsChecked
        {
            get => this.isChecked;
            set
            {
                if (this.isChecked != value)
                {
                    this.isChecked = value;
                    // The string must match the property name exactly, or bound controls will not
                    // refresh.
                    this.OnPropertyChanged("IsChecked");
                }
            }
        }
        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get => this.outlookCalendarFolder;
            set
            {
                if (this.outlookCalendarFolder != value)
                {
                    this.outlookCalendarFolder = value;
                    this.OnPropertyChanged("OutlookCalendarFolder");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// An empty delegate is assigned so OnPropertyChanged can raise the event without a null
        /// check, even when there are no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
