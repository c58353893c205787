using System.Diagnostics.CodeAnalysis;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.AutomationTracking;
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.Versioning;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.WindowsMediaPlayer;

[ExcludeFromCodeCoverage]
public class WindowsMediaPlayerLegacyRetreiver : IDocumentRetreiver
{
    private readonly AutomationPath AutomationPath;
    private readonly ILogger<WindowsMediaPlayerLegacyRetreiver> Logger;
    
    public WindowsMediaPlayerLegacyRetreiver(ILoggerFactory loggerFactory)
    {
        Logger = loggerFactory.CreateLogger<WindowsMediaPlayerLegacyRetreiver>();

        // The path walks Pane, then Custom, then Edit; the Edit element holds the text shown as
        // the current document.
        AutomationPath = new AutomationPath(
            new AutomationNodeRule[]
            {
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Custom, null),
                new AutomationNodeRule(ControlType.Edit, null)
            },
            Logger,
            false);
    }

    private static bool CanRetreive(ApplicationInfo application)
    {
        // The process name compares case-insensitively, and only major versions below 10 are
        // handled here.
        return string.Equals(application.ProcessName, StringResources.LookupString(36527), StringComparison.OrdinalIgnoreCase) &&
               application.ProductMajorPart < 10;
    }

    [RequiresUnreferencedCode("Calls ManicTime.Client.Plugins.WindowsMediaPlayer.WindowsMediaPlayerLegacyRetreiver.GetDocumentFromProcess(IntPtr)")]
    [UnconditionalSuppressMessage("Trimming", "IL2026",
        Justification = "WindowsMediaPlayerLegacyRetreiver is incompatible with trimming. It is effectively internal and used from WindowsMediaPlayerPluginServiceConfigurator.")]
    public DocumentInfo? GetDocument(ApplicationInfo application)
    {
        // Returning null tells the host this retriever does not apply to the application.
        if (!CanRetreive(application))
            return null;

        return GetDocumentFromProcess(application.WindowHandle);
    }
    
    [RequiresUnreferencedCode("WindowsMediaPlayerLegacyRetreiver is incompatible with trimming. It is effectively internal and used from WindowsMediaPlayerPluginServiceConfigurator.")]
    public DocumentInfo? GetDocumentFromProcess(IntPtr windowHandle)
    {
        var docName = AutomationPath.GetTextValue(windowHandle);
        // A null result means no text was found. Text that parses as a TimeSpan, such as
        // "00:03:15", is elapsed playback time, so it is not reported as a document.
        if (docName is null ||
            TimeSpan.TryParse(docName, out var _))
        {
            return null;
        }

        // The same text is used as both the group and the document name.
        return new DocumentInfo
        {
            DocumentGroupName = docName,
            DocumentName = docName,
            DocumentType = StringResources.LookupString(36541)
        };
    }
}
