namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>The wizard's texts and defaults; the two update intervals are one value.</summary>
    public static class Constants
    {
        public const string AddOutlookTimelineDisplayName = "Outlook calendar";
        public const string OutlookTimelineDefaultTitle = "Outlook calendar";
        public const string DefaultTimelineDisplayName = "Outlook calendar";
        public const int DefaultUpdateIntervalInSeconds = 300;
        public const string DefaultUpdateInterval = "300";
    }
}
