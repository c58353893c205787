/*
 * Holds one recent jump-list document and counts retries while the jump list does not yet show a
 * file. The cached document is returned only while it is current for the same window handle. A
 * mismatch clears it and resets the retry count, and each counted retry clears the cache.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

public class RecentFileCache
{
    // 'remember' the last seen jump list document for a short while, before calling CheckJumpListFileRetryExceeded() to give
    // the shell time to update the jump list files
    private CachedDocument? _cache = null;
    public int _retryCount = 0;

    public void Cache(ApplicationInfo applicationInfo, DocumentInfo documentInfo)
    {
        _cache = new CachedDocument(applicationInfo, documentInfo, DocumentCacheOption.Custom);
    }

    public DocumentInfo? GetOrClearFromCache(ApplicationInfo applicationInfo)
    {
        if (_cache is null)
            return null;

        if (_cache.IsCurrentFor(applicationInfo))
            return _cache.Document;

        _cache = null;
        _retryCount = 0;
        return null;
    }

    /// <summary>
    /// Counts a retry unless incrementCounter is false, in which case it only reports. It returns
    /// true from the eighth counted retry on: counts 1 to 7 give false, and 8 gives true.
    /// </summary>
    public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
    {
        if (incrementCounter)
        {
            _cache = null;
            _retryCount += 1;
        }

        return _retryCount > 7;
    }

    internal class CachedDocument : DocumentCache
    {
        public nint WindowHandle { get; set; }

        public CachedDocument(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption option)
            : base(applicationInfo, documentInfo, option)
        {
            WindowHandle = applicationInfo.WindowHandle;
        }

        public bool IsCurrentFor(ApplicationInfo applicationInfo)
        {
            return IsUpToDate() && applicationInfo.WindowHandle.Equals(WindowHandle) && IsMatch(applicationInfo);
        }
    }
}
