// Stand-in for NVelocity's context types (NVelocity.Context.IContext, NVelocity.VelocityContext):
// the named values a template reads as $name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NVelocity.Context
{
    /// <summary>The values a template sees, by name.</summary>
    public interface IContext
    {
        /// <summary>Sets the value under the key and returns the value that was there before.</summary>
        object Put(string key, object value);

        object Get(string key);

        bool ContainsKey(object key);

        object Remove(object key);

        object[] Keys { get; }
    }
}

namespace NVelocity
{
    using NVelocity.Context;

    /// <summary>
    /// Names are looked up as written first; a name that differs only in case finds the value too.
    /// </summary>
    public class VelocityContext : IContext
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object Put(string key, object value)
        {
            if (key == null) return null;
            _values.TryGetValue(key, out var old);
            _values[key] = value;
            return old;
        }

        public object Get(string key)
        {
            if (key == null) return null;
            if (_values.TryGetValue(key, out var value)) return value;
            var other = _values.Keys.FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
            return other == null ? null : _values[other];
        }

        public bool ContainsKey(object key)
        {
            return key is string name && _values.ContainsKey(name);
        }

        public object Remove(object key)
        {
            if (!(key is string name) || !_values.TryGetValue(name, out var old)) return null;
            _values.Remove(name);
            return old;
        }

        public object[] Keys => _values.Keys.Cast<object>().ToArray();
    }
}
