using System.Diagnostics.CodeAnalysis;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.AutomationTracking;
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.Versioning;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.WindowsMediaPlayer;

[ExcludeFromCodeCoverage]
public class WindowsMediaPlayerRetreiver : IDocumentRetreiver
{
    private readonly AutomationPath AutomationPath;
    private readonly ILogger<WindowsMediaPlayerRetreiver> Logger;
    
    public WindowsMediaPlayerRetreiver(ILoggerFactory loggerFactory)
    {
        Logger = loggerFactory.CreateLogger<WindowsMediaPlayerRetreiver>();

        // This path differs from the legacy one only in its middle step, which is Group here and
        // Custom there.
        AutomationPath = new AutomationPath(
            new AutomationNodeRule[]
            {
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Group, null),
                new AutomationNodeRule(ControlType.Edit, null)
            },
            Logger,
            false);
    }

    private static bool CanRetreive(ApplicationInfo application)
    {
        // The process name compares case-insensitively, and only major versions 10 and above are
        // handled here, complementing the legacy retriever.
        return string.Equals(application.ProcessName, StringResources.LookupString(36534), StringComparison.OrdinalIgnoreCase) &&
               application.ProductMajorPart >= 10;
    }

    [RequiresUnreferencedCode("Calls ManicTime.Client.Plugins.WindowsMediaPlayer.WindowsMediaPlayerRetreiver.GetDocumentFromProcess(IntPtr)")]
    [UnconditionalSuppressMessage("Trimming", "IL2026",
        Justification = "WindowsMediaPlayerRetreiver is incompatible with trimming. It is effectively internal and used from WindowsMediaPlayerPluginServiceConfigurator.")]
    public DocumentInfo? GetDocument(ApplicationInfo application)
    {
        if (!CanRetreive(application))
            return null;

        return GetDocumentFromProcess(application.WindowHandle);
    }
    
    [RequiresUnreferencedCode("WindowsMediaPlayerRetreiver is incompatible with trimming. It is effectively internal and used from WindowsMediaPlayerPluginServiceConfigurator.")]
    public DocumentInfo? GetDocumentFromProcess(IntPtr windowHandle)
    {
        var docName = AutomationPath.GetTextValue(windowHandle);
        // Text that parses as a TimeSpan is elapsed playback time, not a title, so it yields no
        // document.
        if (docName is null ||
            TimeSpan.TryParse(docName, out var _))
        {
            return null;
        }

        // The same text fills both the group name and the document name.
        return new DocumentInfo
        {
            DocumentGroupName = docName,
            DocumentName = docName,
            DocumentType = StringResources.LookupString(36493)
        };
    }
}
