/*
 * Holds two nullable strings, Name and Id, with no behavior.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarFolder
    {
        public string? Name { get; set; }
        public string? Id { get; set; }
    }
}
