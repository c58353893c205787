/*
 * Reports a process as private or public from its latest cached browser message and ranks as a
 * process-specific provider. It returns null when no message or privacy flag is cached, which
 * leaves the status undecided here.
 */
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;

namespace Plugins.Socket;

[ApplicationStatusProvider(ApplicationStatusPriority = ApplicationStatusPriority.ProcessSpecific)]
public class SocketStatusProvider : IApplicationStatusProvider
{
    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
    {
        bool? isPrivate = DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId);
        if (isPrivate != null)
        {
            return isPrivate.Value ? ApplicationStatus.Private : ApplicationStatus.Public;
        }

        return null;
    }
}
