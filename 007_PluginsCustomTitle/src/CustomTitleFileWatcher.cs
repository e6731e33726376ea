/*
 * Raises Changed when one file, given by full path, is created, changed, deleted or renamed, or
 * when a rename moves its folder to or from the folder's path while the file exists there. Two
 * FileSystemWatcher instances watch the grandparent folder recursively: one filtered to the file
 * name, one catching every rename. Start replaces any running watchers, and syncObject serialises
 * Start, Stop and the file events.
 */
namespace Plugins.CustomTitle;

using Finkit.ManicTime.Shared.Logging;
using System;
using System.IO;
using System.Threading;

public class CustomTitleFileWatcher
{
    private readonly object syncObject = new object();

    /// <summary>
    /// Starts as an empty delegate so OnChanged can invoke it without a null check when no handler
    /// is attached.
    /// </summary>
    private EventHandler changed = delegate
    {
    };

    private FileSystemWatcher watcher;

    private FileSystemWatcher parentWatcher;

    private readonly string path;

    private readonly string filename;

    private readonly string directory;

    private readonly string searchDirectory;

    public event EventHandler Changed
    {
        add
        {
            EventHandler original;
            EventHandler source = this.changed;
            // Retries Delegate.Combine until CompareExchange finds the field unchanged since it
            // was read, so concurrent subscribers are not lost.
            do
            {
                original = source;
                EventHandler updated = (EventHandler)Delegate.Combine(original, value);
                source = Interlocked.CompareExchange(ref this.changed, updated, original);
            }
            while (original != source);
        }
        remove
        {
            EventHandler original;
            EventHandler source = this.changed;
            do
            {
                original = source;
                EventHandler updated = (EventHandler)Delegate.Remove(original, value);
                source = Interlocked.CompareExchange(ref this.changed,
                    updated, original);
            }
            while (original != source);
        }
    }

    public CustomTitleFileWatcher(string path)
    {
        this.path = path;
        // For C:\a\b\t.txt, directory is C:\a\b and searchDirectory is C:\a, so renames of b
        // itself are visible.
        directory = Path.GetDirectoryName(path);
        searchDirectory = Path.GetDirectoryName(directory);
        filename = Path.GetFileName(path);
    }

    public void Start()
    {
        lock (syncObject)
        {
            // Tears down any previous watchers first, so calling Start twice leaves one pair
            // active.
            Stop();
            try
            {
                watcher = new FileSystemWatcher(searchDirectory, filename);
                parentWatcher = new FileSystemWatcher(searchDirectory);
                watcher.Created += OnEvent;
                watcher.Deleted += OnEvent;
                watcher.Changed += OnEvent;
                watcher.Renamed += OnEvent;
                parentWatcher.Renamed += Parent_OnRenamed;
                watcher.EnableRaisingEvents = true;
                watcher.IncludeSubdirectories = true;
                parentWatcher.EnableRaisingEvents = true;
                parentWatcher.IncludeSubdirectories = true;
            }
            catch (Exception ex)
            {
                // Setup errors, such as a missing search folder, are only logged; Changed then
                // stays silent until Start succeeds.
                ApplicationLog.WriteError(ex);
            }
        }
    }

    public void Stop()
    {
        lock (syncObject)
        {
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Renamed -= OnEvent;
                watcher.Dispose();
                watcher.Deleted -= OnEvent;
                watcher.Created -= OnEvent;
                watcher.Changed -= OnEvent;
                watcher = null;
            }
            if (parentWatcher != null)
            {
                parentWatcher.EnableRaisingEvents = false;
                parentWatcher.Dispose();
                parentWatcher.Renamed -= Parent_OnRenamed;
                parentWatcher = null;
            }
        }
    }

    private void OnEvent(object sender, FileSystemEventArgs e)
    {
        lock (syncObject)
        {
            // The name filter also matches same-named files in other subfolders, so only the exact
            // full path, compared case-insensitively, triggers Changed.
            if (watcher != null && string.Compare(e.FullPath, this.path, StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.OnChanged();
            }
        }
    }

    private void Parent_OnRenamed(object sender, RenamedEventArgs e)
    {
        // True when the file's folder is renamed and the file exists at the new location, when a
        // folder takes the file's folder path and holds the file, or when the file itself is
        // renamed away.
        if (string.Compare(e.OldFullPath, directory, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, filename)) || (string.Compare(e.FullPath, directory, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, filename)) || string.Compare(e.OldFullPath, path, StringComparison.OrdinalIgnoreCase) == 0))
        {
            OnChanged();
        }
    }

    private void OnChanged()
    {
        // Handlers run synchronously on the raising thread; from OnEvent that happens while
        // syncObject is held.
        changed(this, EventArgs.Empty);
    }
}
