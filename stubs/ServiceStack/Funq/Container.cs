// Stand-in for Funq (the IoC container in ServiceStack): singletons from instances, factories and
// autowiring (constructor and public settable properties); the last registration of a type wins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Funq
{
    public class ResolutionException : Exception
    {
        public ResolutionException(Type missingType)
            : base($"Required dependency of type {missingType.FullName} could not be resolved.") { }
    }

    public class Container : IDisposable
    {
        private class Entry
        {
            public Func<Container, object> Factory;
            public bool Transient;
            public bool Created;
            public bool OwnedInstance;
            public object Instance;
        }

        private readonly Dictionary<Type, Entry> _entries = new Dictionary<Type, Entry>();
        private readonly object _sync = new object();

        public void Register<T>(T instance)
            => Set(typeof(T), new Entry { Instance = instance, Created = true });

        public void Register<T>(Func<Container, T> factory)
            => Set(typeof(T), new Entry { Factory = c => factory(c), OwnedInstance = true });

        public void RegisterAs<TImpl, TAs>() where TImpl : TAs => RegisterAutoWiredAs<TImpl, TAs>();

        public void RegisterAutoWired<T>() => RegisterAutoWiredAs<T, T>();

        public void RegisterAutoWiredAs<TImpl, TAs>() where TImpl : TAs
            => Set(typeof(TAs), new Entry { Factory = c => c.CreateAutoWired(typeof(TImpl)), OwnedInstance = true });

        internal void RegisterAutoWiredAs(Type implementation, Type asType)
            => Set(asType, new Entry { Factory = c => c.CreateAutoWired(implementation), OwnedInstance = true });

        /// <summary>A type that is built anew, autowired, on every resolve (the host's services).</summary>
        internal void RegisterTransient(Type type)
            => Set(type, new Entry { Factory = c => c.CreateAutoWired(type), Transient = true });

        private void Set(Type type, Entry entry)
        {
            lock (_sync) _entries[type] = entry;
        }

        public bool Exists(Type type)
        {
            lock (_sync) return _entries.ContainsKey(type);
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public T TryResolve<T>()
        {
            var instance = TryResolve(typeof(T));
            return instance == null ? default(T) : (T)instance;
        }

        public object Resolve(Type type)
        {
            if (!Exists(type))
                throw new ResolutionException(type);
            return TryResolve(type);
        }

        public object TryResolve(Type type)
        {
            Entry entry;
            lock (_sync)
            {
                if (!_entries.TryGetValue(type, out entry))
                    return null;
                if (entry.Transient)
                    return entry.Factory(this);
                // Singletons are built once, under the lock, so two threads never build two.
                if (!entry.Created)
                {
                    entry.Instance = entry.Factory(this);
                    entry.Created = true;
                }
                return entry.Instance;
            }
        }

        /// <summary>
        /// Creates the type through its longest constructor whose parameters can all be resolved,
        /// then sets its public settable properties of registered types.
        /// </summary>
        public object CreateAutoWired(Type type)
        {
            var ctors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToList();
            if (ctors.Count == 0)
                throw new MissingMethodException($"{type.FullName} has no public constructor.");
            var ctor = ctors.FirstOrDefault(c => c.GetParameters().All(p => Exists(p.ParameterType) || p.HasDefaultValue))
                       ?? ctors[0];
            var args = ctor.GetParameters()
                .Select(p => Exists(p.ParameterType) || !p.HasDefaultValue ? Resolve(p.ParameterType) : p.DefaultValue)
                .ToArray();
            var instance = ctor.Invoke(args);
            AutoWire(instance);
            return instance;
        }

        /// <summary>Sets every public property whose type is registered and that has a setter, private ones too.</summary>
        public void AutoWire(object instance)
        {
            foreach (var prop in instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (prop.GetIndexParameters().Length > 0 || prop.GetSetMethod(true) == null || !Exists(prop.PropertyType))
                    continue;
                prop.SetValue(instance, TryResolve(prop.PropertyType));
            }
        }

        /// <summary>Disposes the singletons the container built itself.</summary>
        public void Dispose()
        {
            List<Entry> entries;
            lock (_sync)
            {
                entries = _entries.Values.Where(e => e.OwnedInstance && e.Created).ToList();
                _entries.Clear();
            }
            foreach (var disposable in entries.Select(e => e.Instance).OfType<IDisposable>().Distinct())
                disposable.Dispose();
        }
    }
}
