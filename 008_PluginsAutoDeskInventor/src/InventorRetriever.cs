/*
 * Reports the file open in a running Inventor process as the current document for application
 * tracking. CheckForProcess picks windows by process name. GetDocumentInfo then asks the running
 * Inventor COM application for the full path of its active document and stores each non-null
 * result in a cache keyed by window title. When the call fails with the retry-later COM code, it
 * returns the cached entry for that title instead. Any other failure is logged and gives null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoDeskInventor
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.UseCache)]
    public class InventorRetriever : DocumentRetreiverBase
    {
        private const uint ServerCallRetryLater = 2147549450u;

        /// <summary>
        /// Only non-null results are stored, so each entry is the last document seen under that
        /// window title.
        /// </summary>
        private readonly Dictionary<string, DocumentInfo> _inventorPathCache = new Dictionary<string, DocumentInfo>();
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            // The match ignores case, so "inventor" also qualifies.
            return string.Equals(application.ProcessName, "Inventor", StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            // A null title becomes the empty string so it can still act as a dictionary key.
            var title = application.WindowTitle ?? string.Empty;
            try
            {
                var docInfo = GetActiveInventorDocInfo();
                if (docInfo != null)
                    _inventorPathCache[title] = docInfo;
                return docInfo;
            }
            catch (COMException e) when (unchecked((uint)e.ErrorCode) == ServerCallRetryLater)
            {
                // Inventor is busy: give the document last seen with this title.
                return _inventorPathCache.GetValueOrDefault(title);
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
                return null;
            }
        }

        private DocumentInfo GetActiveInventorDocInfo()
        {
            DocumentInfo docInfo = null;
            dynamic inventorApp = null;

            try
            {
                inventorApp = MarshalEx.GetActiveObject("Inventor.Application");

                dynamic activeDocument = ReflectionDynamicWrapperExtension.GetReflectionDynamicWrapper(inventorApp).ActiveDocument;
                dynamic path = ReflectionDynamicWrapperExtension.GetReflectionDynamicWrapper(activeDocument).FullFileName;
                // A null or empty path gives null, and the existing cache entry for this title
                // stays as it was.
                if (string.IsNullOrEmpty(path)) return null;

                docInfo = new DocumentInfo
                {
                    DocumentGroupName = Path.GetDirectoryName(path),
                    DocumentName = path
                };
                docInfo.DocumentType = "part.inventor";
            }
            finally
            {
                // This runs on every exit, including the early return and thrown exceptions, so an
                // acquired application reference is always released.
                if (inventorApp != null)
                    Marshal.FinalReleaseComObject(inventorApp);
            }
            return docInfo;

        }
    }
}
