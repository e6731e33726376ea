/*
 * Remembers the document found for one window and counts failed jump-list lookups. A cached
 * document is returned only while it is up to date, belongs to the same window handle and still
 * matches the application. Otherwise the cache and the counter are reset together.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
    public class RecentFileCache
    {
        private WindowDocumentCache _cache;
        public int _retryCount;

        public void Cache(ApplicationInfo applicationInfo, DocumentInfo documentInfo)
        {
            _cache = new WindowDocumentCache(applicationInfo, documentInfo, DocumentCacheOption.FullMatchRequired);
        }

        public DocumentInfo GetOrClearFromCache(ApplicationInfo applicationInfo)
        {
            if (_cache == null)
            {
                return null;
            }

            if (_cache.IsCacheValidFor(applicationInfo))
            {
                return _cache.Document;
            }

            _cache = null;
            _retryCount = 0;

            return null;
        }

        /// <summary>
        /// Each counted failure also drops the cached document. The result is true once more than
        /// six failures accumulate, so the seventh counted call returns true. Passing false only
        /// reads the state.
        /// </summary>
        public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
        {
            if (incrementCounter)
            {
                _cache = null;
                _retryCount++;
            }

            return _retryCount > 6;
        }

        internal class WindowDocumentCache : DocumentCache
        {
            public nint WindowHandle { get; set; }

            public WindowDocumentCache(ApplicationInfo applicationInfo, DocumentInfo document, DocumentCacheOption option)
                : base(applicationInfo, document, option)
            {
                WindowHandle = applicationInfo.WindowHandle;
            }

            public bool IsCacheValidFor(ApplicationInfo applicationInfo)
            {
                // The window handle is compared as well as the base checks, so the same
                // application in another window misses.
                return IsUpToDate() && applicationInfo.WindowHandle.Equals(WindowHandle) && IsMatch(applicationInfo);
            }
        }
    }
}
