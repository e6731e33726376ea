/*
 * Finds the full path of a recently used file from Windows jump lists, the
 * *.automaticDestinations-ms files under the user's Recent\AutomaticDestinations folder, given a
 * document name. Parsed lists are kept in a dictionary keyed by app id. A list is reparsed only
 * when its file's last write time is newer than the cached copy, and lists older than 30 days are
 * dropped. A lookup first tries the list that last gave a match for the same process, remembered
 * in a small LRU cache, and falls back to searching every list. SetIsEnabled(true) also registers
 * the code-page encoding provider, once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Logging;
using JumpList;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
    public class JumpListRecentFileRetriever
    {
        private readonly TimeSpan _maxAutoDestAge;
        private readonly TimeSpan _maxAutoDestFileAge;
        private readonly string[] _excludedAppIds;
        /// <summary>
        /// Parsed jump lists keyed by app id (the file name without extension), each stored with
        /// the file's last write time, which decides when to reload it.
        /// </summary>
        private readonly Dictionary<string, AutomaticDestinationWithTimestamp> _automaticDestinationsWithTimestamps;
        /// <summary>
        /// Maps a process id to the app id of the list that last gave a match for it; holds up to
        /// 10 entries with the four-hour lifetime passed to the cache.
        /// </summary>
        private readonly LruCache<int, string> _automaticDestinationFileByProcessId;
        private readonly object _initLock = new object();
        /// <summary>
        /// Set under _initLock so the encoding provider is registered only once, even with
        /// concurrent enable calls.
        /// </summary>
        private bool _initializationRequested;

        public JumpListRecentFileRetriever()
        {
            _maxAutoDestAge = TimeSpan.FromDays(30);
            _maxAutoDestFileAge = TimeSpan.FromHours(1);
            _excludedAppIds = new[] { AppIdHelper.Clock, AppIdHelper.TimeLine };
            _automaticDestinationsWithTimestamps = new Dictionary<string, AutomaticDestinationWithTimestamp>();
            _automaticDestinationFileByProcessId = new LruCache<int, string>(10, TimeSpan.FromHours(4));
        }

        public bool IsEnabled { get; private set; }

        public void SetIsEnabled(bool enabled)
        {
            IsEnabled = enabled;

            if (enabled)
            {
                EnsureInitialized();
            }
        }

        /// <summary>
        /// The full path of the recent file whose name starts the document name, looked up first in the
        /// jump list already found for the process, else in all lists; null when none matches.
        /// RecentFileRetrieved is false when the lists could not be read.
        /// </summary>
        public (string FilePath, bool RecentFileRetrieved) GetRecentFilePathDocument(string documentName, int processId)
        {
            // Any failure while reading or parsing the lists is logged and reported as
            // RecentFileRetrieved = false instead of propagating to the caller.
            try
            {
                var automaticDestinationOfProcess = GetAutomaticDestinationForProcessId(processId);
                var (appId, path, _) = automaticDestinationOfProcess != null
                    ? GetAutoDestPathForProcessId(automaticDestinationOfProcess, documentName)
                    : GetLatestAutomaticDestination(documentName);

                // Only a successful match is remembered, so a process with no match searches all
                // lists again on its next lookup.
                if (path != null)
                {
                    _automaticDestinationFileByProcessId.AddOrUpdate(processId, appId);
                }

                return (path, true);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                return (null, false);
            }
        }

        private (string AppFriendlyName, string DocumentPath, DateTimeOffset? LastAccessTime) GetLatestAutomaticDestination(string documentPath)
        {
            LoadAutoDestFileOnFsChange();

            var automaticDestinationWithTimestamps = _automaticDestinationsWithTimestamps.Values.ToArray();

            return GetAutoDestPath(documentPath, automaticDestinationWithTimestamps);
        }

        private (string AppFriendlyName, string DocumentPath, DateTimeOffset? LastAccessTime) GetAutoDestPathForProcessId(AutomaticDestinationWithTimestamp automaticDestinationWithTimestampOfProcess, string documentPath)
        {
            LoadAutoDestFileOnFsChange(automaticDestinationWithTimestampOfProcess);
            var automaticDestinationWithTimestamps = new[] { automaticDestinationWithTimestampOfProcess };

            var autoDestPath = GetAutoDestPath(documentPath, automaticDestinationWithTimestamps);

            // If the process's own list no longer yields a match, the search widens to every list,
            // which also refreshes them from disk.
            return autoDestPath.IsNull()
                ? GetLatestAutomaticDestination(documentPath)
                : autoDestPath;
        }

        private AutomaticDestinationWithTimestamp GetAutomaticDestinationForProcessId(int processId)
        {
            // The stored value is an app id, used as the dictionary key. The result is null when
            // the process is unknown, its entry has left the LRU cache, or the list has since been
            // evicted.
            var path = _automaticDestinationFileByProcessId.GetValueOrDefault(processId);
            if (path == null)
            {
                return null;
            }

            return _automaticDestinationsWithTimestamps.GetValueOrDefault(path);
        }

        private (string AppFriendlyName, string DocumentPath, DateTimeOffset? LastAccessTime) GetAutoDestPath(string documentPath,
            params AutomaticDestinationWithTimestamp[] automaticDestinationWithTimestamps)
        {
            // Flattens every entry of the given lists, keeping the owning app id, and keeps only
            // entries whose path contains the document name, ignoring case.
            var candidates = automaticDestinationWithTimestamps
                .SelectMany(
                    automaticDestinationWithTimestamp =>
                        automaticDestinationWithTimestamp
                            .AutomaticDestination
                            .DestListEntries
                            .Select(destListEntry => new { destListEntry, automaticDestinationWithTimestamp.AutomaticDestination.AppId.AppId }))
                .Where(item => item.destListEntry.Path.Contains(documentPath, StringComparison.OrdinalIgnoreCase))
                .Select(item =>
                {
                    // An entry whose path GetFileName rejects is dropped rather than failing the
                    // whole search.
                    try
                    {
                        return new
                        {
                            AutoDestPath = item.destListEntry.Path,
                            FileName = System.IO.Path.GetFileName(item.destListEntry.Path),
                            LastAccessTime = item.destListEntry.LastModified,
                            item.AppId
                        };
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                })
                .Where(candidate => candidate != null);

            // Newest entry first, so when several files match, the most recently modified one
            // wins.
            var customTitleMatch = candidates
                    .OrderByDescending(candidate => candidate.LastAccessTime)
                    .ToArray()
                    .FirstOrDefault(candidate => MatchesFilePrefix(candidate.FileName, documentPath));

            var path = customTitleMatch != null ? customTitleMatch.AutoDestPath : null;
            var appFriendlyName = customTitleMatch != null ? customTitleMatch.AppId : null;
            var lastAccessTime = customTitleMatch != null
                ? (DateTimeOffset?)customTitleMatch.LastAccessTime
                : null;

            // All three values are null when nothing matches.
            return (appFriendlyName, path, lastAccessTime);
        }

        private void LoadAutoDestFileOnFsChange(AutomaticDestinationWithTimestamp automaticDestinationWithTimestamp = null)
        {
            // With a cached list, only its own source file is checked again; otherwise the whole
            // folder is scanned.
            var autoDests = GetAutoDestFiles(automaticDestinationWithTimestamp?.AutomaticDestination.SourceFile);

            foreach (var autoDest in autoDests)
            {
                var existingAutomaticDestinationWithTimestamp = _automaticDestinationsWithTimestamps.GetValueOrDefault(autoDest.AppId);

                // Skips parsing when the file is not newer than the cached copy, so an unchanged
                // list is read only once.
                if (existingAutomaticDestinationWithTimestamp != null && autoDest.Timestamp <= existingAutomaticDestinationWithTimestamp.Timestamp)
                {
                    continue;
                }

                var automaticDestination = JumpList.JumpList.LoadAutoJumplist(autoDest.FilePath);
                _automaticDestinationsWithTimestamps[autoDest.AppId] = new AutomaticDestinationWithTimestamp(automaticDestination, autoDest.Timestamp);
            }

            // Collected into an array first, because the dictionary cannot be modified while it is
            // being enumerated.
            var staleAutoDestAppIds =
                _automaticDestinationsWithTimestamps.Values
                    .Where(HasExpired)
                    .Select(item => item.AutomaticDestination.AppId.AppId)
                    .ToArray();

            foreach (var staleAutoDestAppId in staleAutoDestAppIds)
            {
                _automaticDestinationsWithTimestamps.Remove(staleAutoDestAppId);
            }
        }

        private JumpListFile[] GetAutoDestFiles(string fileName)
        {
            // A single named file bypasses IsRelevant, so its age and the excluded app ids are not
            // checked here.
            if (fileName != null)
            {
                var file = new FileInfo(fileName);

                return new[] { JumpListFile.Create(fileName, file.LastWriteTime) };
            }

            var directoryInfo = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft\\Windows\\Recent\\AutomaticDestinations"));

            return directoryInfo.GetFiles("*.automaticDestinations-ms")
                .Select(fileInfo => JumpListFile.Create(fileInfo.FullName, fileInfo.LastWriteTime))
                .Where(IsRelevant)
                .ToArray();
        }

        internal class JumpListFile
        {
            public JumpListFile(string filePath, string appId, DateTime timestamp)
            {
                FilePath = filePath;
                AppId = appId;
                Timestamp = timestamp;
            }
            public string FilePath { get; }
            public string AppId { get; }
            public DateTime Timestamp { get; }

            public static JumpListFile Create(string fileName, DateTime lastAccessTime)
            {
                return new JumpListFile(fileName, Path.GetFileNameWithoutExtension(fileName), lastAccessTime);
            }
        }

        private void EnsureInitialized()
        {
            lock (_initLock)
            {
                if (_initializationRequested)
                {
                    return;
                }

                // Makes code-page encodings available through Encoding.GetEncoding, which .NET
                // Core does not provide by default.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                _initializationRequested = true;
            }
        }

        /// <summary>
        /// Here windowText receives the candidate file name and fileName the document name. The
        /// match is case-insensitive and accepts the name alone, or the name followed by " - " and
        /// text with no further hyphen. For "Notes": "Notes" and "Notes - draft.txt" match; "Notes
        /// - a-b.txt" and "Notes2.txt" do not.
        /// </summary>
        internal static bool MatchesFilePrefix(string windowText, string fileName)
        {
            if (string.IsNullOrEmpty(windowText))
            {
                return false;
            }

            if (!windowText.StartsWith(fileName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var suffix = windowText.Substring(fileName.Length);
            if (suffix.StartsWith(" - "))
            {
                if (suffix.LastIndexOf('-') == suffix.IndexOf('-'))
                {
                    return true;
                }
            }
            else if (suffix == string.Empty)
            {
                return true;
            }            

            return false;
        }

        private bool HasExpired(AutomaticDestinationWithTimestamp autoTs)
        {
            // Expired when written before midnight today minus 30 days; on any given day, a list
            // last written 31 days earlier is dropped.
            return autoTs.Timestamp < DateTime.Today.Subtract(_maxAutoDestAge);
        }

        private bool IsRelevant(JumpListFile jumpListFile)
        {
            // Kept only if written after the same 30-day cut-off and not one of the excluded app
            // ids. A file exactly at the cut-off is neither relevant nor expired.
            if (jumpListFile.Timestamp > DateTime.Today.Subtract(_maxAutoDestAge))
            {
                return !_excludedAppIds.Contains(jumpListFile.AppId);
            }

            return false;
        }
    }
}
