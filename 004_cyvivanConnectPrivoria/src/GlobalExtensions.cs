using cyvivan.Connect.Privoria.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace cyvivan.Connect.Privoria
{
    /// <summary>
    /// Conversion helpers for Privoria flag strings, bit masks and HLGRUNDSYS setting dictionaries.
    /// </summary>
    public static class GlobalExtensions
    {
        /// <summary>
        /// Konvertiert ein nullbares String-Flag zu bool.
        /// </summary>
        /// <param name="input">Flag als String</param>
        /// <returns></returns>
        public static bool ToBool(this string input)
        {
            // Null and empty strings both count as false. The comparison is case-insensitive
            // through ToLower, so "J" and "TRUE" also count as true.
            if (string.IsNullOrEmpty(input)) return false;
            var val = input.ToLower();
            if (val == "j" || val == "w" || val == "t" || val == "true" || val == "1")
                return true;
            return false;
        }

        /// <summary>
        /// Überprüft ob ein Flag in einer Zahl gesetzt ist.
        /// </summary>
        /// <param name="value">Source value</param>
        /// <param name="flag">Flag</param>
        /// <returns>true wenn das Flag gesetzt ist</returns>
        public static bool IsFlagged(this int value, int flag)
        {
            // Every bit of flag must be set. A flag of 0 is therefore always reported as set, and
            // for a value of 6, flag 2 is true while flag 3 is false.
            return (value & flag) == flag;
        }

        /// <summary>
        /// Extract entities from Dictionary.
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string Extract(this Dictionary<string, HLGRUNDSYS> dic, string key, string defaultValue = "")
        {
            // A missing key returns the default. A present key whose wert is null returns null,
            // not the default.
            if (dic.ContainsKey(key)) return dic[key].wert;
            return defaultValue;
        }

        /// <summary>
        /// Extract entities from Dictionary.
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool Extract(this Dictionary<string, HLGRUNDSYS> dic, string key, bool defaultValue = false)
        {
            if (dic.ContainsKey(key)) return dic[key].wert.ToBoolean();
            return defaultValue;
        }

        /// <summary>
        /// Extract entities from Dictionary.
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static int Extract(this Dictionary<string, HLGRUNDSYS> dic, string key, int defaultValue = 0)
        {
            if (dic.ContainsKey(key)) return dic[key].wert.ToInt();
            return defaultValue;
        }

        /// <summary>
        /// Extract entities from Dictionary.
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T Extract<T>(this Dictionary<string, HLGRUNDSYS> dic, string key, Func<string, T> getEntity, T defaultValue)
        {
            if (dic.ContainsKey(key))
            {
                // The converter only runs when the key exists and receives the raw wert string.
                return getEntity(dic[key].wert);
            }
            return defaultValue;
        }

        /// <summary>
        /// The web side uses "X" where Privoria uses "O" for the same gender. All other codes pass
        /// through unchanged, and null becomes an empty string.
        /// </summary>
        public static string MapGenderToPrivoria(this string genderWeb, bool toPrivoriaEntity)
        {
            if (toPrivoriaEntity && genderWeb == "X") return "O";
            if (!toPrivoriaEntity && genderWeb == "O") return "X";
            return genderWeb ?? string.Empty;
        }
    }
}
