/*
 * Holds an AutomaticDestination together with a DateTime. Both values are set once by the
 * constructor and are then exposed through read-only properties, so an instance cannot be changed
 * after it is created.
 */
using JumpList.Automatic;
using System;

namespace Plugins.CustomTitle
{
    public class AutomaticDestinationWithTimestamp
    {
        private readonly AutomaticDestination automaticDestination;
        private readonly DateTime timestamp;

        public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
        {
            this.automaticDestination = automaticDestination;
            this.timestamp = timestamp;
        }

        public AutomaticDestination AutomaticDestination => automaticDestination;
        public DateTime Timestamp => timestamp;
    }
}
