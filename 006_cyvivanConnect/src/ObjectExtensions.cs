/*
 * Extension helpers for any object: copying public properties into a dictionary, testing whether a
 * value is one of several options, and turning an object into gzip-compressed UTF-8 JSON bytes.
 * The comparer-free IsIn hands off to the comparer overload, which does the null and empty checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace cyvivan.Connect
{
    public static class ObjectExtensions
    {
        public static Dictionary<string, object> ToDict<T>(this T obj)
        {
            // Reads the properties of the static type T, not the runtime type, so properties that
            // exist only on a derived class are left out.
            return typeof(T).GetProperties().ToDictionary(p => p.Name, p => p.GetValue(obj, null));
        }

        /// <summary>
        /// Returns true if input is an element of options
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="input"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static bool IsIn<T>(this T input, params T[] options) where T : IComparable
        {
            return input.IsIn(EqualityComparer<T>.Default, options);
        }

        public static bool IsIn<T>(this T input, IEqualityComparer<T> comparer, params T[] options)
        {
            // A null input gives false even when options contains null.
            if (input == null)
                return false;
            if(options.Length == 0)
                return false;
            return options.Any(opt => comparer.Equals(input, opt));
        }

        /// <summary>
        /// The object as gzip-compressed UTF-8 JSON.
        /// </summary>
        public static byte[] ToCompressedJsonBytes<T>(this T obj)
        {
            var json = System.Text.Encoding.UTF8.GetBytes(ServiceStack.Text.JsonSerializer.SerializeToString(obj));
            using (var output = new System.IO.MemoryStream())
            {
                using (var gzip = new System.IO.Compression.GZipStream(output, System.IO.Compression.CompressionMode.Compress))
                {
                    gzip.Write(json, 0, json.Length);
                }
                // ToArray runs after the inner using has disposed the GZipStream, which writes the
                // final gzip block; a MemoryStream still returns its bytes after it is closed.
                return output.ToArray();
            }
        }
    }
}
