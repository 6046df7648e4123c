using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    public static class OperationsExtensions 
	{
        /// <summary>
        /// Returns a SessionData object containing the string as sessionId.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public static SessionData ToSessionData(this string sessionId)
        {
            return new SessionData
            {
                SessionId = sessionId
            };
        }

        /// <summary>
        /// Is collection null or empty
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> list)
        {
            // Count() enumerates the whole sequence unless it is a collection, so a lazy query
            // runs once here and again at the caller.
            return list == null || list.Count() == 0;
        }

        /// <summary>
        /// Is collection not null or empty
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool NotNullOrEmpty(this ICollection list)
        {
            // Takes the non-generic ICollection, so it works on arrays and lists but not on plain
            // IEnumerable sequences.
            return list != null && list.Count > 0;
        }

        /// <summary>
        /// Get all enum values
        /// </summary>
        public static IEnumerable<T> GetEnumValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        /// <summary>
        /// Is response an error or has errors?
        /// </summary>
        public static bool IsError(this object obj)
        {
            // Null and objects that do not implement IHasResponseStatus are treated as not an
            // error, so this never throws on an arbitrary response.
            if (obj == null)
            {
                return false;
            }

            var resp = (obj as IHasResponseStatus);
            if (resp != null && resp.ResponseStatus != null)
            {
                // A ResponseStatus with neither errors nor an error code counts as success. Either
                // an entry in Errors or a non-empty ErrorCode on its own marks an error.
                if (resp.ResponseStatus.Errors.IsNullOrEmpty() == false || resp.ResponseStatus.ErrorCode.IsNullOrEmpty() == false)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
