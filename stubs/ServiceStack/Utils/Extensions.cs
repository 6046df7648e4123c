// Stand-in for ServiceStack's utility extension methods (ServiceStack.Common) that
// ServiceStack.Text 10.5 doesn't hold: argument checks, collections, error responses, ids.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ServiceStack.Model;
using ServiceStack.Web;

namespace ServiceStack
{
    public static class AssertExtensions
    {
        public static void ThrowIfNull(this object obj) => ThrowIfNull(obj, null);

        public static void ThrowIfNull(this object obj, string varName)
        {
            if (obj == null)
                throw new ArgumentNullException(varName ?? "object");
        }

        public static void ThrowIfNullOrEmpty(this string strValue) => ThrowIfNullOrEmpty(strValue, null);

        public static void ThrowIfNullOrEmpty(this string strValue, string varName)
        {
            if (string.IsNullOrEmpty(strValue))
                throw new ArgumentNullException(varName ?? "string");
        }

        public static void ThrowIfNullOrEmpty(this ICollection collection) => ThrowIfNullOrEmpty(collection, null);

        public static void ThrowIfNullOrEmpty(this ICollection collection, string varName)
        {
            if (collection == null || collection.Count == 0)
                throw new ArgumentNullException(varName ?? "collection");
        }
    }

    public static class EnumerableExtensions
    {
        public static IEnumerable<T> Safe<T>(this IEnumerable<T> enumerable) => enumerable ?? Enumerable.Empty<T>();

        /// <summary>A later item with the same key replaces the earlier one; null gives an empty dictionary.</summary>
        public static Dictionary<TKey, T> ToSafeDictionary<T, TKey>(this IEnumerable<T> list, Func<T, TKey> expr)
        {
            var map = new Dictionary<TKey, T>();
            foreach (var item in list.Safe())
                map[expr(item)] = item;
            return map;
        }

        public static bool IsEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;

        public static bool IsEmpty<T>(this T[] collection) => collection == null || collection.Length == 0;

        public static IEnumerable<T[]> BatchesOf<T>(this IEnumerable<T> sequence, int batchSize)
        {
            var batch = new List<T>(batchSize);
            foreach (var item in sequence)
            {
                batch.Add(item);
                if (batch.Count == batchSize)
                {
                    yield return batch.ToArray();
                    batch.Clear();
                }
            }
            if (batch.Count > 0)
                yield return batch.ToArray();
        }
    }

    public static class ExecExtensions
    {
        public static void ExecAll<T>(this IEnumerable<T> instances, Action<T> action)
        {
            foreach (var instance in instances)
                action(instance);
        }
    }

    public static class DtoUtils
    {
        /// <summary>The exception's own status where it has one, else its type name and message.</summary>
        public static ResponseStatus ToResponseStatus(this Exception ex)
            => ex is IResponseStatusConvertible convertible
                ? convertible.ToResponseStatus()
                : new ResponseStatus(ex.GetType().Name, ex.Message);
    }

    public static class HttpResultUtils
    {
        /// <summary>True for a failed call's result: an exception (an HttpError from ExecuteMessage).</summary>
        public static bool IsErrorResponse(this object response) => response is Exception;

        /// <summary>The DTO a result carries: an HttpError's error response, else the result itself.</summary>
        public static object GetResponseDto(this object response) => response is HttpError error ? error.Response : response;
    }

    public static class WebRequestUtils
    {
        /// <summary>The ResponseStatus of a response DTO or failed result, or null.</summary>
        public static ResponseStatus GetResponseStatus(this object response)
        {
            switch (response)
            {
                case null:
                    return null;
                case HttpError error when error.Response != null:
                    return error.Response.GetResponseStatus();
                case Exception ex:
                    return ex.ToResponseStatus();
                case IHasResponseStatus hasStatus:
                    return hasStatus.ResponseStatus;
            }
            var prop = response.GetType().GetProperty("ResponseStatus", BindingFlags.Public | BindingFlags.Instance);
            return prop?.PropertyType == typeof(ResponseStatus) ? (ResponseStatus)prop.GetValue(response) : null;
        }
    }

    public static class IdUtils
    {
        /// <summary>urn:{type name}:{id}, in lower case type name.</summary>
        public static string CreateUrn<T>(object id) => $"urn:{typeof(T).Name.ToLowerInvariant()}:{id}";

        /// <summary>The value of IHasId&lt;&gt;.Id, or of the property named Id.</summary>
        public static object GetId<T>(this T entity)
        {
            var type = entity.GetType();
            var hasId = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHasId<>));
            var prop = hasId?.GetProperty("Id") ?? type.GetProperty("Id", BindingFlags.Public | BindingFlags.Instance);
            return prop?.GetValue(entity);
        }
    }

    public static class HttpRequestExtensions
    {
        /// <summary>The URL up to the host's base path, e.g. http://host:1337 (null without HTTP).</summary>
        public static string GetBaseUrl(this IRequest httpReq)
        {
            if (string.IsNullOrEmpty(httpReq?.AbsoluteUri))
                return null;
            var url = httpReq.AbsoluteUri;
            var query = url.IndexOf('?');
            if (query >= 0)
                url = url.Substring(0, query);
            var pathInfo = httpReq.PathInfo ?? "";
            return url.EndsWith(pathInfo, StringComparison.OrdinalIgnoreCase) ? url.Substring(0, url.Length - pathInfo.Length) : url;
        }
    }
}
