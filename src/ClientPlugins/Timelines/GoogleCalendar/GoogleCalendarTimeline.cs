/*
 * Holds a calendar timeline's settings in the base Timeline's Properties dictionary rather than in
 * fields, so every getter and setter reads or writes that shared store under a key equal to the
 * property's own name.
 */
using Finkit.ManicTime.Plugins.Timelines;
using System;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        /// <summary>
        /// Keys come from nameof, so renaming a property changes its key, and values already set
        /// under the old name are no longer read back.
        /// </summary>
        public int GroupColor
        {
            get => this.GetPropertyValueOrDefault<int>(nameof(GroupColor));
            set => this.Properties[nameof(GroupColor)] = value;
        }

        /// <summary>The key of the timeline's sign-in in the token store.</summary>
        public string TimelineKey
        {
            get => this.GetPropertyValueOrDefault<string>(nameof(TimelineKey));
            set => this.Properties[nameof(TimelineKey)] = value;
        }

        /// <summary>
        /// An array of calendar identifiers, stored and returned as a single dictionary value.
        /// </summary>
        public string[] CalendarsToShow
        {
            get => this.GetPropertyValueOrDefault<string[]>(nameof(CalendarsToShow));
            set => this.Properties[nameof(CalendarsToShow)] = value;
        }

        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
