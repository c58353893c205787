/*
 * Raises Changed when one file path is changed, created, deleted or renamed, or when a directory
 * rename moves that file into or out of place. Start builds two FileSystemWatchers rooted one
 * level above the file's folder, and Stop tears them down. Both of these, and the file handler,
 * run under syncLock. The handlers narrow the broad watcher events down to the exact path before
 * raising the event.
 */
using Finkit.ManicTime.Shared.Logging;
using System;
using System.IO;
using System.Threading;

namespace Plugins.CustomTitle
{
    public class CustomTitleFileWatcher
    {
        private readonly object syncLock = new object();
        /// <summary>
        /// Starts as a no-op delegate so RaiseChangeEvent can invoke it before any handler has been
        /// added.
        /// </summary>
        private EventHandler changed = delegate { };

        private FileSystemWatcher fileWatcher;
        private FileSystemWatcher dirWatcher;

        private readonly string path;

        private readonly string fileName;
        private readonly string fileDir;
        private readonly string parentDir;

        public event EventHandler Changed
        {
            add
            {
                EventHandler newEvent, existingEvent = changed;
                do
                {
                    newEvent = (EventHandler)Delegate.Combine(existingEvent, value);
                    existingEvent = Interlocked.CompareExchange(ref changed, newEvent, existingEvent);
                }
                while (existingEvent != newEvent);
            }
            remove
            {
                EventHandler newEvent, existingEvent = changed;
                do
                {
                    newEvent = (EventHandler)Delegate.Remove(existingEvent, value);
                    existingEvent = Interlocked.CompareExchange(ref changed, newEvent, existingEvent);
                }
                while (existingEvent != newEvent);
            }
        }

        public CustomTitleFileWatcher(string path)
        {
            this.path = path;

            // For example, C:\a\b\t.txt gives fileName t.txt, fileDir C:\a\b and parentDir C:\a.
            // Watching C:\a lets a rename of C:\a\b itself be seen.
            fileName = Path.GetFileName(path);
            fileDir = Path.GetDirectoryName(path);
            parentDir = Path.GetDirectoryName(fileDir);
        }

        public void Start()
        {
            lock (syncLock)
            {
                // Calling Start again replaces the running watchers instead of adding a second
                // pair. The nested lock in Stop is allowed because Monitor locks are reentrant.
                Stop();

                try
                {
                    // The name filter also matches same-named files in any folder under parentDir,
                    // so FileOrDirChanged must check the full path.
                    fileWatcher = new FileSystemWatcher(parentDir, fileName);
                    fileWatcher.IncludeSubdirectories = true;
                    fileWatcher.Changed += FileOrDirChanged;
                    fileWatcher.Created += FileOrDirChanged;
                    fileWatcher.Deleted += FileOrDirChanged;
                    fileWatcher.Renamed += FileOrDirChanged;
                    fileWatcher.EnableRaisingEvents = true;

                    // This watcher has no filter and reports every rename under parentDir.
                    // DirRenamed picks out the ones that matter.
                    dirWatcher = new FileSystemWatcher(parentDir);
                    dirWatcher.IncludeSubdirectories = true;
                    dirWatcher.Renamed += DirRenamed;
                    dirWatcher.EnableRaisingEvents = true;
                }

                catch (Exception e)
                {
                    // Failures, such as a missing parentDir, are logged and not thrown. Any
                    // watcher created before the failure stays running.
                    ApplicationLog.WriteError(e);
                }
            }
        }

        public void Stop()
        {
            lock (syncLock)
            {
                if (fileWatcher != null)
                {
                    fileWatcher.EnableRaisingEvents = false;
                    fileWatcher.Changed -= FileOrDirChanged;
                    fileWatcher.Dispose();
                    fileWatcher.Created -= FileOrDirChanged;
                    fileWatcher.Deleted -= FileOrDirChanged;
                    fileWatcher.Renamed -= FileOrDirChanged;
                    fileWatcher = null;
                }

                if (dirWatcher != null)
                {
                    dirWatcher.EnableRaisingEvents = false;
                    dirWatcher.Renamed -= DirRenamed;
                    dirWatcher.Dispose();
                    dirWatcher = null;
                }
            }
        }

        private void FileOrDirChanged(object sender, FileSystemEventArgs args)
        {
            lock (syncLock)
            {
                // Drops events that arrive after Stop has cleared the watcher under the same lock.
                if (fileWatcher != null)
                {
                    if (string.Compare(args.FullPath, path, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        RaiseChangeEvent();
                    }
                }
            }
        }

        private void DirRenamed(object sender, RenamedEventArgs args)
        {
            // Raises the event when fileDir is renamed away and the file exists at the new
            // location, when a folder is renamed to fileDir and the file is there, or when the
            // file itself is renamed away. This handler does not take syncLock.
            if (string.Compare(args.OldFullPath, fileDir, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(args.FullPath, fileName)) ||
                string.Compare(args.FullPath, fileDir, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(args.FullPath, fileName)) ||
                string.Compare(args.OldFullPath, path, StringComparison.OrdinalIgnoreCase) == 0)
            {
                RaiseChangeEvent();
            }
        }

        private void RaiseChangeEvent()
        {
            // Handlers run on the watcher's callback thread, and when called from FileOrDirChanged
            // they run while syncLock is held.
            changed(this, EventArgs.Empty);
        }
    }
}
