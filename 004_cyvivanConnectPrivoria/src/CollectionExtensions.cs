using System.Collections.Generic;

namespace cyvivan.Connect.Privoria
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Moves the item at the index to the front; the items before it move one place back.
        /// </summary>
        public static void MoveItemAtIndexToFront<T>(this List<T> list, int index)
        {
            var item = list[index];
            list.RemoveAt(index);
            list.Insert(0, item);
        }

        /// <summary>
        /// The value of the key as text, null when the key is missing or its value is null.
        /// </summary>
        public static string GetStringValueOrNull(this IDictionary<string, object> dictionary, string key)
        {
            return dictionary != null && dictionary.TryGetValue(key, out var value) ? value?.ToString() : null;
        }
    }
}
