// Stand-in of the UIAComWrapper library, which no registry serves: the UI Automation control types that
// the parts name.
namespace UIAComWrapper
{
    public sealed class ControlType
    {
        public static readonly ControlType Custom = new();
        public static readonly ControlType Edit = new();
        public static readonly ControlType Group = new();
        public static readonly ControlType Pane = new();

        private ControlType()
        {
        }
    }
}
