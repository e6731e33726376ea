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

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.ProcessName, "acrobat", StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            if (lastTitle == application.WindowTitle)
                return cachedInfo;
            else
            {
                cachedInfo = ResolveDocumentInfo();
                lastTitle = application.WindowTitle;
                return cachedInfo;
            }
        }

        private DocumentInfo ResolveDocumentInfo()
        {
            dynamic acrobat = null;
            dynamic plugin = null;
            dynamic document = null;
            dynamic test = null;
            dynamic fullPathName = null;

            try
            {
                acrobat = Activator.CreateInstance(Type.GetTypeFromProgID("AcroExch.App"));
                plugin = GetProperty(acrobat, "GetActiveDoc", BindingFlags.InvokeMethod, null);

                if (plugin == null)
                {
                    ApplicationLog.WriteInfo("No document found from Adobe reader.");
                    return null;
                }

                document = GetProperty(plugin, "GetPDDoc", BindingFlags.InvokeMethod, null);
                test = GetProperty(document, "GetJSObject", BindingFlags.InvokeMethod, null);
                fullPathName = GetProperty(test, "URL", BindingFlags.GetProperty, null);

                if (fullPathName != null)
                {
                    var name = fullPathName.ToString();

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
                if (test != null)
                    Marshal.ReleaseComObject(test);
                if (document != null)
                    Marshal.ReleaseComObject(document);
                if (plugin != null)
                    Marshal.ReleaseComObject(plugin);
                if (acrobat != null)
                    Marshal.ReleaseComObject(acrobat);
            }

            return null;
        }

        private static dynamic GetProperty(object obj, string propertyName, BindingFlags bindingFlags, params object[] args)
        {
            return obj.GetType().InvokeMember(propertyName, bindingFlags, null, obj, args);
        }
    }
}
