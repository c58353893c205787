// Stand-in of the UIAComWrapper library, which no registry serves: the UI Automation control types that
// the parts name.
namespace UIAComWrapper
{
    public sealed class ControlType
    {
        public static readonly ControlType Custom = new("Custom");
        public static readonly ControlType Edit = new("Edit");
        public static readonly ControlType Group = new("Group");
        public static readonly ControlType Pane = new("Pane");

        private ControlType(string programmaticName) => ProgrammaticName = programmaticName;

        public string ProgrammaticName { get; }

        public override string ToString() => ProgrammaticName;
    }
}
