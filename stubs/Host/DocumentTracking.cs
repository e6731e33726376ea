// Stand-in for the tracker host: the document-tracking types that the plug-ins use.
using System.Reflection;

namespace ManicTime
{
    public interface IServiceConfigurator
    {
        void ConfigureServices(Microsoft.Extensions.DependencyInjection.IServiceCollection services);
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public class ApplicationInfo
    {
        public string ProcessName { get; set; }
        public string WindowTitle { get; set; }
        public int? ProductMajorPart { get; set; }
        public int? ProcessId { get; set; }
        public nint WindowHandle { get; set; }
    }

    public class DocumentInfo
    {
        public string DocumentGroupName { get; set; }
        public string DocumentName { get; set; }
        public string DocumentType { get; set; }
    }

    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public enum DocumentCacheOption
    {
        None,
        Enabled,
        UseCache,
        CacheByTitle,
        FromLastAccess,
        FullMatchRequired
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
        public int CallOrder { get; set; }
    }

    /// <summary>A document remembered for a window; it matches the same process and title.</summary>
    public class DocumentCache
    {
        private readonly ApplicationInfo _application;

        public DocumentCache(ApplicationInfo application, DocumentInfo document, DocumentCacheOption option)
        {
            _application = application;
            Document = document;
            Option = option;
        }

        public DocumentInfo Document { get; }
        public DocumentCacheOption Option { get; }

        public bool IsUpToDate() => true;

        public bool IsMatch(ApplicationInfo application) =>
            string.Equals(application.ProcessName, _application.ProcessName, StringComparison.OrdinalIgnoreCase)
            && application.WindowTitle == _application.WindowTitle;
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application) =>
            CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo GetDocumentInfo(ApplicationInfo application);
    }
}

namespace Finkit.ManicTime.Common.Win32.COM
{
    using System.Runtime.InteropServices;

    public static class MarshalEx
    {
        private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        /// <summary>There is no COM here: no program is ever running to answer.</summary>
        public static object GetActiveObject(string progId) =>
            throw new COMException($"Operation unavailable ({progId})", MK_E_UNAVAILABLE);
    }

    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic GetReflectionDynamicWrapper(object target) => new ReflectionDynamicWrapper(target);

        private sealed class ReflectionDynamicWrapper : System.Dynamic.DynamicObject
        {
            private readonly object _target;

            public ReflectionDynamicWrapper(object target) => _target = target;

            public override bool TryGetMember(System.Dynamic.GetMemberBinder binder, out object result)
            {
                result = _target.GetType().InvokeMember(binder.Name,
                    BindingFlags.GetProperty | BindingFlags.GetField | BindingFlags.Public | BindingFlags.Instance,
                    null, _target, null);
                return true;
            }
        }
    }
}
