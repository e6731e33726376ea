// Stand-in for the tracker host's loading of plug-ins and its part of document tracking.
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime.Hosting
{
    /// <summary>
    /// Loads plug-in assemblies as the host does: one container per plug-in with the host's services,
    /// its IServiceConfigurator classes run, then its [Plugin] classes created.
    /// </summary>
    public sealed class PluginHost : IDisposable
    {
        private readonly string _dataDir;
        private readonly List<ServiceProvider> _providers = new();
        private readonly List<object> _plugins = new();
        private readonly List<string> _failures = new();

        public PluginHost(string dataDir)
        {
            _dataDir = Path.GetFullPath(dataDir);
            Settings = new GlobalAppSettings(_dataDir);
        }

        public GlobalAppSettings Settings { get; }

        /// <summary>What the plug-ins registered: timeline and source types, factories, fetchers, loaders.</summary>
        public TimelineRegistry Registry { get; } = new();

        public TimelinesMessageClient TimelinesMessageClient { get; } = new();

        /// <summary>One line for each plug-in that failed to load.</summary>
        public IReadOnlyList<string> Failures => _failures;

        /// <summary>The plug-in assemblies (Plugins.*.dll) of a folder.</summary>
        public static Assembly[] FindPluginAssemblies(string folder) =>
            Directory.GetFiles(folder, "Plugins.*.dll").Order().Select(Assembly.LoadFrom).ToArray();

        public void Load(params Assembly[] assemblies)
        {
            foreach (var assembly in assemblies)
            {
                try
                {
                    LoadAssembly(assembly);
                }
                catch (Exception e)
                {
                    Fail(assembly.GetName().Name, e);
                }
            }
        }

        private void LoadAssembly(Assembly assembly)
        {
            var name = assembly.GetName().Name;
            var context = new PluginContext(name, Path.GetDirectoryName(assembly.Location), Path.Combine(_dataDir, "Plugins", name));
            Directory.CreateDirectory(context.ContentDir);

            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton(Settings);
            services.AddSingleton(context);
            services.AddSingleton<ITranslator, Translator>();
            services.AddSingleton<ITimelineTypeRegistry>(Registry);
            services.AddSingleton<ISourceTypeRegistry>(Registry);
            services.AddSingleton<ITimelineFactory>(Registry);
            services.AddSingleton<ITimelineEntityFactory>(Registry);
            services.AddSingleton(new IPE());
            services.AddSingleton(TimelinesMessageClient);

            var types = LoadableTypes(assembly);
            foreach (var type in types.Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var configurator = type.GetConstructor(new[] { typeof(PluginContext) }) is { } constructor
                    ? constructor.Invoke(new object[] { context })
                    : Activator.CreateInstance(type);
                ((IServiceConfigurator)configurator).ConfigureServices(services);
            }

            var provider = services.BuildServiceProvider();
            _providers.Add(provider);

            foreach (var type in types.Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
            {
                try
                {
                    _plugins.Add(CreatePlugin(provider, type));
                }
                catch (Exception e)
                {
                    Fail(type.FullName, e is TargetInvocationException { InnerException: not null } ? e.InnerException : e);
                }
            }
        }

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        private static object CreatePlugin(IServiceProvider provider, Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => Resolve(provider, p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }

        private static object Resolve(IServiceProvider provider, Type type)
        {
            if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(Func<>))
                return provider.GetRequiredService(type);

            var resultType = type.GetGenericArguments()[0];
            var resolve = Expression.Call(typeof(ServiceProviderServiceExtensions), nameof(ServiceProviderServiceExtensions.GetRequiredService),
                new[] { resultType }, Expression.Constant(provider));
            return Expression.Lambda(type, resolve).Compile();
        }

        private void Fail(string what, Exception e)
        {
            var line = $"{what} failed to load: {e.GetType().Name}: {e.Message}";
            _failures.Add(line);
            ApplicationLog.WriteError(line);
        }

        /// <summary>Services of one kind from every plug-in.</summary>
        public IEnumerable<T> GetServices<T>() => _providers.SelectMany(p => p.GetServices<T>());

        /// <summary>Asks the document retrievers in their CallOrder until one answers.</summary>
        public DocumentInfo GetDocument(ApplicationInfo application) =>
            GetServices<IDocumentRetreiver>()
                .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0)
                .Select(r => r.GetDocument(application))
                .FirstOrDefault(d => d != null);

        /// <summary>Asks the application status providers until one answers.</summary>
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle) =>
            GetServices<IApplicationStatusProvider>()
                .Select(p => p.GetApplicationStatus(process, windowHandle))
                .FirstOrDefault(s => s != null);

        /// <summary>
        /// Loads one timeline's day view through the given loader, else the one registered for its type,
        /// as the host's day view does; a failure the loader reports is thrown.
        /// </summary>
        public DayViewLoadResult LoadDayView(Timeline timeline, DateTime fromLocalTime, DateTime toLocalTime, IDayViewLoader loader = null)
        {
            var done = new TaskCompletionSource<DayViewLoadResult>();
            (loader ?? Registry.DayViewLoaders[timeline.TypeName]).BeginLoad(new Dictionary<Timeline, object> { [timeline] = null }, fromLocalTime, toLocalTime,
                (results, error) =>
                {
                    if (error != null)
                        done.TrySetException(error);
                    else
                        done.TrySetResult(results[timeline]);
                });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            foreach (var plugin in _plugins.OfType<IDisposable>())
                plugin.Dispose();
            foreach (var provider in _providers)
                provider.Dispose();
        }
    }
}
