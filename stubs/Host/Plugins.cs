// Stand-in for the tracker host: what a plug-in is told about itself.
namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext
    {
        public PluginContext(string spec, string assemblyDir, string contentDir)
        {
            Spec = spec;
            AssemblyDir = assemblyDir;
            ContentDir = contentDir;
        }

        /// <summary>The plug-in's name.</summary>
        public string Spec { get; }

        /// <summary>The folder the plug-in's assembly was loaded from.</summary>
        public string AssemblyDir { get; }

        /// <summary>The plug-in's own folder under the host's data folder.</summary>
        public string ContentDir { get; }
    }
}
