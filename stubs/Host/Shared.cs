// Stand-in for the tracker host: shared types that the plug-ins use.
namespace Finkit.ManicTime.Shared
{
    /// <summary>Jump-list app ids of the tracker's own programs (stand-in values).</summary>
    public static class AppIdHelper
    {
        public const string Clock = "ManicTime.Clock";
        public const string TimeLine = "ManicTime.TimeLine";
    }

    public static class TupleExtensions
    {
        /// <summary>True when every item of the tuple is its default (null).</summary>
        public static bool IsNull<T1, T2, T3>(this (T1, T2, T3) tuple) =>
            EqualityComparer<(T1, T2, T3)>.Default.Equals(tuple, default);
    }

    /// <summary>Holds at most <c>capacity</c> entries, each for at most <c>maxAge</c>; the least recently used goes first.</summary>
    public class LruCache<TKey, TValue>
    {
        private readonly int _capacity;
        private readonly TimeSpan _maxAge;
        private readonly LinkedList<(TKey Key, TValue Value, DateTime Added)> _entries = new();

        public LruCache(int capacity, TimeSpan maxAge)
        {
            _capacity = capacity;
            _maxAge = maxAge;
        }

        public TValue GetValueOrDefault(TKey key)
        {
            lock (_entries)
            {
                var node = Find(key);
                if (node == null)
                    return default;
                _entries.Remove(node);
                if (DateTime.UtcNow - node.Value.Added > _maxAge)
                    return default;
                _entries.AddFirst(node);
                return node.Value.Value;
            }
        }

        public void AddOrUpdate(TKey key, TValue value)
        {
            lock (_entries)
            {
                if (Find(key) is { } node)
                    _entries.Remove(node);
                _entries.AddFirst((key, value, DateTime.UtcNow));
                if (_entries.Count > _capacity)
                    _entries.RemoveLast();
            }
        }

        private LinkedListNode<(TKey Key, TValue Value, DateTime Added)> Find(TKey key)
        {
            for (var node = _entries.First; node != null; node = node.Next)
                if (EqualityComparer<TKey>.Default.Equals(node.Value.Key, key))
                    return node;
            return null;
        }
    }
}
