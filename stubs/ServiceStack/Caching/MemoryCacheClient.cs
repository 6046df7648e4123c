// Stand-in for ServiceStack (ServiceStack.Caching): the cache client interface and an in-memory
// cache, the host's default when the container holds no other.
using System;
using System.Collections.Concurrent;

namespace ServiceStack.Caching
{
    public interface ICacheClient
    {
        bool Remove(string key);
        void FlushAll();
        /// <summary>The cached value, or default(T) when absent or expired.</summary>
        T Get<T>(string key);
        bool Set<T>(string key, T value, TimeSpan expiresIn);
    }

    public class MemoryCacheClient : ICacheClient
    {
        private readonly ConcurrentDictionary<string, Tuple<object, DateTime>> _entries = new ConcurrentDictionary<string, Tuple<object, DateTime>>();

        public bool Remove(string key) => _entries.TryRemove(key, out _);

        public void FlushAll() => _entries.Clear();

        public T Get<T>(string key)
        {
            if (!_entries.TryGetValue(key, out var entry))
                return default(T);
            if (entry.Item2 <= DateTime.UtcNow)
            {
                _entries.TryRemove(key, out _);
                return default(T);
            }
            return (T)entry.Item1;
        }

        public bool Set<T>(string key, T value, TimeSpan expiresIn)
        {
            _entries[key] = Tuple.Create((object)value, DateTime.UtcNow.Add(expiresIn));
            return true;
        }
    }
}
