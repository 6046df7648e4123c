using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.Caching;
using ServiceStack.Model;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Base of the caching repositories: keeps values in the <see cref="ICacheClient"/> under
	/// "{type name}:{key}" for the cache expiry of the global options (10 minutes by default).
	/// </summary>
	public abstract class CachedRepositoryBase
	{
		public ICacheClient Cache { get; set; }

		public IConfigurationManager ConfigurationManager { get; set; }

		protected TimeSpan CacheExpiry => ConfigurationManager?.Settings?.GlobalOptions?.GetCacheExpiryMin() ?? TimeSpan.FromMinutes(10);

		protected static string GetCacheKey<T>(string key) => typeof(T).Name + ":" + key;

		public T GetCachedValue<T>(string key)
		{
			return Cache == null ? default(T) : Cache.Get<T>(GetCacheKey<T>(key));
		}

		/// <summary>
		/// Returns the cached value, or loads, caches and returns it when there is none.
		/// </summary>
		public T GetCachedValue<T>(string key, Func<T> loader)
		{
			var value = GetCachedValue<T>(key);
			if (value != null)
				return value;

			value = loader();
			if (value != null)
				SetCachedValue(key, value);
			return value;
		}

		public void SetCachedValue<T>(string key, T value)
		{
			Cache?.Set(GetCacheKey<T>(key), value, CacheExpiry);
		}

		public void RemoveCachedValue<T>(string key)
		{
			Cache?.Remove(GetCacheKey<T>(key));
		}

		/// <summary>
		/// Returns the values for the keys in their order: cached values that are not stale are
		/// handed to onHits, the missing and stale ones are loaded by loader in one call and cached.
		/// </summary>
		public List<T> GetCachedValues<T>(IEnumerable<string> keys, Func<List<string>, IEnumerable<T>> loader, Action<List<T>> onHits = null, Func<T, bool> isStale = null)
			where T : IHasId<string>
		{
			var keyList = keys?.Distinct().ToList() ?? new List<string>();
			var found = new Dictionary<string, T>();
			var misses = new List<string>();

			foreach (var key in keyList)
			{
				var value = GetCachedValue<T>(key);
				if (value != null && (isStale == null || !isStale(value)))
					found[key] = value;
				else
					misses.Add(key);
			}

			if (found.Count > 0)
				onHits?.Invoke(found.Values.ToList());

			if (misses.Count > 0)
			{
				foreach (var value in loader(misses) ?? Enumerable.Empty<T>())
				{
					if (value?.Id == null)
						continue;
					SetCachedValue(value.Id, value);
					found[value.Id] = value;
				}
			}

			return keyList.Where(found.ContainsKey).Select(k => found[k]).ToList();
		}
	}
}
