// Stand-in of the host SDK's UI Automation walker. There is no UI Automation on this machine, so a path
// finds no element and gives no text.
using System;
using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.AutomationTracking
{
    /// <summary>One step of a path: a child element of the control type, with the name when one is given.</summary>
    public class AutomationNodeRule
    {
        public AutomationNodeRule(ControlType controlType, string? name) => ControlType = controlType;

        public ControlType ControlType { get; }
    }

    /// <summary>Walks from a window through the rules' elements to the last one and reads its text.</summary>
    public class AutomationPath(AutomationNodeRule[] rules, ILogger logger, bool searchDescendants)
    {
        /// <summary>The text of the path's last element in the window, or null when it is not found.</summary>
        public string? GetTextValue(IntPtr windowHandle)
        {
            logger.LogDebug("No UI Automation here: no {Step} element under window {Handle}", rules[0].ControlType, windowHandle);
            return null;
        }
    }
}
