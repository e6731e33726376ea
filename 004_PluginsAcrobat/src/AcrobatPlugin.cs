/*
 * Registers a document retriever that, for the acrobat process, asks the running application over
 * COM for its active document and turns that document's path into a DocumentInfo. The configurator
 * adds AcrobatRetreiver as a singleton IDocumentRetreiver, and the base class calls
 * CheckForProcess and GetDocumentInfo. GetDocumentInfo keeps the last window title and its result,
 * so the COM lookup in ResolveDocumentInfo runs only when the title changes.
 */
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.Acrobat
{
    public class AcrobatPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services
               .AddSingleton<IDocumentRetreiver, AcrobatRetreiver>();
        }
    }

    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.CacheByTitle)]
    public class AcrobatRetreiver : DocumentRetreiverBase
    {
        private string lastTitle;
        private DocumentInfo cachedInfo;

        /// <summary>
        /// The process name is compared without regard to case, so Acrobat and ACROBAT both match.
        /// </summary>
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.ProcessName, "acrobat", StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            // A title equal to the previous one returns the stored result, even a stored null from
            // a lookup that found nothing.
            if (lastTitle == application.WindowTitle)
                return cachedInfo;
            else
            {
                cachedInfo = ResolveDocumentInfo();
                // The title is stored only after the lookup, so each cached result belongs to the
                // title it was resolved for.
                lastTitle = application.WindowTitle;
                return cachedInfo;
            }
        }

        private DocumentInfo ResolveDocumentInfo()
        {
            dynamic acrobat = null;
            dynamic activeDocument = null;
            dynamic document = null;
            dynamic jsObject = null;
            dynamic fullPathName = null;

            try
            {
                // Each lookup creates a new late-bound COM reference from the ProgID and then
                // follows it to the active view, its PDDoc, the JS object and finally the URL.
                acrobat = Activator.CreateInstance(Type.GetTypeFromProgID("AcroExch.App"));
                activeDocument = GetProperty(acrobat, "GetActiveDoc", BindingFlags.InvokeMethod, null);

                if (activeDocument == null)
                {
                    ApplicationLog.WriteInfo("No document found from Adobe reader.");
                    return null;
                }

                document = GetProperty(activeDocument, "GetPDDoc", BindingFlags.InvokeMethod, null);
                jsObject = GetProperty(document, "GetJSObject", BindingFlags.InvokeMethod, null);
                fullPathName = GetProperty(jsObject, "URL", BindingFlags.GetProperty, null);

                if (fullPathName != null)
                {
                    var name = fullPathName.ToString();

                    // Only URLs of the form slash, one letter, slash are accepted. For example,
                    // /C/Docs/a.pdf becomes C:\Docs\a.pdf, with group name a.pdf. Any other URL
                    // falls through to the null return.
                    if (System.Text.RegularExpressions.Regex.IsMatch(name, "^/[A-Za-z]/"))
                    {
                        name = name.Substring(1, 1) + ":" + name.Substring(2);
                        name = name.Replace('/', '\\');
                        return new DocumentInfo
                        {
                            DocumentGroupName = System.IO.Path.GetFileName(name),
                            DocumentName = name,
                            DocumentType = "PDF"
                        };
                    }
                }
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
            finally
            {
                // References are released in the reverse order they were acquired, on every exit
                // path, including the early return and exceptions.
                if (jsObject != null)
                    Marshal.ReleaseComObject(jsObject);
                if (document != null)
                    Marshal.ReleaseComObject(document);
                if (activeDocument != null)
                    Marshal.ReleaseComObject(activeDocument);
                if (acrobat != null)
                    Marshal.ReleaseComObject(acrobat);
            }

            return null;
        }

        private static dynamic GetProperty(object obj, string propertyName, BindingFlags bindingFlags, params object[] args)
        {
            // Passing null args calls the member with no arguments.
            return obj.GetType().InvokeMember(propertyName, bindingFlags, null, obj, args);
        }
    }
}
