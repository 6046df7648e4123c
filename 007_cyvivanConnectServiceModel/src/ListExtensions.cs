using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Null-safe helpers on lists, dictionaries and sequences.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// The first item matching the predicate; false (and default) for none or a null source.
        /// </summary>
        public static bool TryGetFirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate, out T result)
        {
            if (source != null)
            {
                foreach (var item in source)
                {
                    if (predicate(item))
                    {
                        result = item;
                        return true;
                    }
                }
            }

            result = default(T);
            return false;
        }

        /// <summary>
        /// The first item that is not the default value (null for classes).
        /// </summary>
        public static T FirstNonDefault<T>(this IEnumerable<T> source)
        {
            return source == null ? default(T) : source.FirstOrDefault(x => !EqualityComparer<T>.Default.Equals(x, default(T)));
        }

        /// <summary>
        /// Both sequences one after the other; a null sequence counts as empty.
        /// </summary>
        public static IEnumerable<T> SafeConcat<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            return (first ?? Enumerable.Empty<T>()).Concat(second ?? Enumerable.Empty<T>());
        }

        /// <summary>
        /// True when the sequence is not null and has at least one item.
        /// </summary>
        public static bool IsFilled<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        /// <summary>
        /// Consecutive pieces of at most chunkSize items (the whole list as one piece for a size
        /// below 1); none for a null or empty list.
        /// </summary>
        public static IEnumerable<List<T>> SplitIntoChunks<T>(this List<T> list, int chunkSize)
        {
            if (list == null)
                yield break;

            if (chunkSize < 1)
                chunkSize = Math.Max(list.Count, 1);

            for (var i = 0; i < list.Count; i += chunkSize)
                yield return list.GetRange(i, Math.Min(chunkSize, list.Count - i));
        }

        /// <summary>
        /// The values of the given keys that the dictionary holds, in the order of the keys.
        /// </summary>
        public static IEnumerable<TValue> TryGetValues<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<TKey> keys)
        {
            if (dictionary == null || keys == null)
                yield break;

            foreach (var key in keys)
            {
                if (key != null && dictionary.TryGetValue(key, out var value))
                    yield return value;
            }
        }

        /// <summary>
        /// Removes the key, trying up to maxAttempts times while another thread holds the entry
        /// (1 ms apart); false when the key is not or no longer there.
        /// </summary>
        public static bool TryRemove2<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, out TValue value, int maxAttempts)
        {
            for (var attempt = 1; ; attempt++)
            {
                if (dictionary.TryRemove(key, out value))
                    return true;
                if (!dictionary.ContainsKey(key) || attempt >= maxAttempts)
                    return false;
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// A copy of the dictionary with the given key comparer, the keys in camel case (first
        /// letter lower case) when camelCaseKeys is set; the values are shared.
        /// </summary>
        public static IDictionary<string, object> Clone(this IDictionary<string, object> source, IEqualityComparer<string> comparer, bool camelCaseKeys)
        {
            if (source == null)
                return null;

            var result = new Dictionary<string, object>(comparer ?? EqualityComparer<string>.Default);
            foreach (var entry in source)
            {
                var key = camelCaseKeys && !string.IsNullOrEmpty(entry.Key)
                    ? char.ToLowerInvariant(entry.Key[0]) + entry.Key.Substring(1)
                    : entry.Key;
                result[key] = entry.Value;
            }

            return result;
        }
    }
}
