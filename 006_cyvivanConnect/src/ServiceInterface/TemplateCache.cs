using System;
using System.Collections.Generic;
using System.Linq;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Templates by key (case-insensitive), loaded on first access and again after Clear or once
    /// the expiry has passed. Of several templates with one key, the last loaded wins.
    /// </summary>
    public class TemplateCache<T> where T : TemplateContainerBase
    {
        private readonly Func<IEnumerable<T>> _loadAll;
        private readonly Action<IEnumerable<T>> _onLoaded;
        private readonly TimeSpan? _expiry;
        private readonly object _syncLock = new object();
        private Dictionary<string, T> _templates;
        private DateTime _loadedAt;
        private bool _loading;

        public TemplateCache(Func<IEnumerable<T>> loadAll, Action<IEnumerable<T>> onLoaded = null, TimeSpan? expiry = null)
        {
            _loadAll = loadAll ?? throw new ArgumentNullException(nameof(loadAll));
            _onLoaded = onLoaded;
            _expiry = expiry;
        }

        public bool TryGetValue(string key, out T value)
        {
            value = null;
            return key != null && Templates.TryGetValue(key, out value);
        }

        public bool ContainsKey(string key)
        {
            return key != null && Templates.ContainsKey(key);
        }

        public IEnumerable<T> All()
        {
            return Templates.Values.ToList();
        }

        /// <summary>
        /// Drops the templates; the next access loads them again.
        /// </summary>
        public void Clear()
        {
            lock (_syncLock)
            {
                _templates = null;
            }
        }

        public void Reload()
        {
            lock (_syncLock)
            {
                _templates = Load();
            }
        }

        private Dictionary<string, T> Templates
        {
            get
            {
                lock (_syncLock)
                {
                    // A lookup from a handler of the loaded event sees the templates loaded before.
                    if (_loading)
                        return _templates ?? new Dictionary<string, T>();
                    if (_templates == null || (_expiry.HasValue && _loadedAt.Add(_expiry.Value) < DateTime.Now))
                        _templates = Load();
                    return _templates;
                }
            }
        }

        private Dictionary<string, T> Load()
        {
            _loading = true;
            try
            {
                var loaded = _loadAll().ToList();
                var result = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
                foreach (var template in loaded.Where(x => x.Key != null))
                    result[template.Key] = template;
                _loadedAt = DateTime.Now;
                _onLoaded?.Invoke(loaded);
                return result;
            }
            finally
            {
                _loading = false;
            }
        }
    }
}
