// Stand-in of the host SDK's plug-in contracts: the marker of a part's plug-in class and the folders the
// host hands a part.
using System;

namespace Finkit.ManicTime.Shared.Plugins
{
    /// <summary>Marks a class that the host constructs from its container once the parts are registered.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext
    {
        /// <summary>The folder that holds the plug-in assembly.</summary>
        public string AssemblyDir { get; set; } = "";

        /// <summary>The folder where a part keeps its user content.</summary>
        public string ContentDir { get; set; } = "";

        public PluginSpec? Spec { get; set; }
    }

    /// <summary>What the host knows of a loaded plug-in.</summary>
    public class PluginSpec
    {
    }
}
