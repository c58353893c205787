// Stand-in of the host SDK's window-tracking contracts: what the host hands a document retriever or a
// status provider about the foreground window, and what they answer.
using System;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime
{
    /// <summary>A part's entry point: the host calls it once to register the part's services.</summary>
    public interface IServiceConfigurator
    {
        void ConfigureServices(IServiceCollection services);
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public class ApplicationInfo
    {
        public string ProcessName { get; set; } = "";
        public string WindowTitle { get; set; } = "";
        public int? ProcessId { get; set; }
        public int? ProductMajorPart { get; set; }
        public nint WindowHandle { get; set; }
    }

    public class DocumentInfo
    {
        public string? DocumentGroupName { get; set; }
        public string? DocumentName { get; set; }
        public string? DocumentType { get; set; }
        public string? Title { get; set; }
    }

    public interface IDocumentRetreiver
    {
        DocumentInfo? GetDocument(ApplicationInfo application);
    }

    public enum DocumentCacheOption
    {
        None,
        Immutable,
        CacheUntilWindowTitleChanges,
        CacheApplicationDocument,
        Custom
    }

    /// <summary>How the host caches a retriever's answers, and in which order it asks the retrievers.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
        public int CallOrder { get; set; }
    }

    /// <summary>A document that the host remembers for a window for a short while.</summary>
    public class DocumentCache
    {
        private static readonly TimeSpan Lifetime = TimeSpan.FromSeconds(30);
        private readonly ApplicationInfo application;
        private readonly DateTime created = DateTime.UtcNow;

        public DocumentCache(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption option)
        {
            application = applicationInfo;
            Document = documentInfo;
        }

        public DocumentInfo Document { get; }

        public bool IsUpToDate() => DateTime.UtcNow - created < Lifetime;

        /// <summary>True for the same process and window title.</summary>
        public bool IsMatch(ApplicationInfo applicationInfo) =>
            applicationInfo.ProcessName == application.ProcessName && applicationInfo.ProcessId == application.ProcessId &&
            applicationInfo.WindowTitle == application.WindowTitle;
    }

    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking
{
    public class ActiveProcess
    {
        public string ProcessName { get; set; } = "";
        public int? ProcessId { get; set; }
    }

    public enum ApplicationStatus
    {
        Public,
        Private
    }

    public enum ApplicationStatusPriority
    {
        ProcessSpecific
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationStatusProviderAttribute : Attribute
    {
        public ApplicationStatusPriority ApplicationStatusPriority { get; set; }
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    /// <summary>A retriever that answers only for the processes that it recognises.</summary>
    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo? GetDocument(ApplicationInfo application) =>
            CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo? GetDocumentInfo(ApplicationInfo application);
    }
}
