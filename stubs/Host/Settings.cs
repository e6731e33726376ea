// Stand-in for the tracker host: its application settings.
namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);

        string DataDir();
    }

    public class GlobalAppSettings
    {
        private readonly string _dataDir;
        private readonly Dictionary<string, object> _values = new();
        private readonly List<Action<IGlobalAppSettingsSnapshot>> _subscribers = new();

        public GlobalAppSettings(string dataDir) => _dataDir = dataDir;

        public IGlobalAppSettingsSnapshot GetSnapshot(object context = null, bool reload = false)
        {
            lock (_values)
                return new Snapshot(new Dictionary<string, object>(_values), _dataDir);
        }

        /// <summary>Changes a setting and tells every subscriber.</summary>
        public void Set(string key, object value)
        {
            lock (_values)
                _values[key] = value;
            foreach (var subscriber in _subscribers.ToArray())
                subscriber(GetSnapshot());
        }

        /// <summary>Calls back on every change; an exception in the callback is logged, not thrown.</summary>
        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChanged)
        {
            Action<IGlobalAppSettingsSnapshot> safe = snapshot =>
            {
                try { onChanged(snapshot); }
                catch (Exception e) { Logging.ApplicationLog.WriteError(e); }
            };
            _subscribers.Add(safe);
            return new Unsubscriber(() => _subscribers.Remove(safe));
        }

        private sealed class Unsubscriber(Action dispose) : IDisposable
        {
            public void Dispose() => dispose();
        }

        private sealed class Snapshot(Dictionary<string, object> values, string dataDir) : IGlobalAppSettingsSnapshot
        {
            public T Get<T>(string key) => values.TryGetValue(key, out var value) ? (T)value : default;

            public string DataDir() => dataDir;
        }
    }
}
