/*
 * Converts culture names to CultureInfo objects through a process-wide cache and maps registration
 * levels to their localized display text. ToCultureInfo resolves each distinct name once, and
 * later calls for that name return the cached instance, including a cached fallback when
 * resolution failed.
 */
using ServiceStack;
using ServiceStack.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public static class LocalizationExtensions
    {
        private static ILog log = LogManager.GetLogger(typeof(ServiceBase));

        private static readonly object cultureLock = new object();
        /// <summary>
        /// Keyed by the exact name passed in with the default case-sensitive comparer, so "de-DE"
        /// and "de-de" get separate entries.
        /// </summary>
        private static Dictionary<string, CultureInfo> cultureDic = new Dictionary<string, CultureInfo>();

        /// <summary>
        /// A null name throws ArgumentNullException from the dictionary lookup, which sits outside
        /// the try block.
        /// </summary>
        public static CultureInfo ToCultureInfo(this string cultureName)
        {
            CultureInfo cultureInfo = null;

            // The cache is read and written under the same lock.
            lock (cultureLock)
            {
            if (cultureDic.ContainsKey(cultureName))
            {
                cultureInfo = cultureDic[cultureName];
            }
            else
            {
                lock (cultureLock)
                {
                    try
                    {
                        cultureInfo = CultureInfo.GetCultureInfo(cultureName);
                    }
                    catch (Exception ex)
                    {
                        log.Warn($"Could not retrieve culture info for '{cultureName}'. Falling back to default culture.", ex);
                        // The fallback is the calling thread's culture at the moment of the first
                        // failure. It is cached under the bad name, so later callers with other
                        // thread cultures get that same culture and no further warning is logged.
                        cultureInfo = CultureInfo.CurrentCulture;
                    }
                    cultureDic[cultureName] = cultureInfo;
                }
            }
            }

            return cultureInfo;
        }

        public static string Localize(this RegistrationLevel level)
        {
            switch (level)
            {
                case RegistrationLevel.Normal:
                    return Localization.Booking.RegistrationLevelNormal;
                case RegistrationLevel.Reservation:
                    return Localization.Booking.RegistrationLevelReservation;
                case RegistrationLevel.WaitingList:
                    return Localization.Booking.RegistrationLevelWaitingList;
                case RegistrationLevel.ProspectiveBuyer:
                    return Localization.Booking.RegistrationLevelProspectiveBuyer;
                case RegistrationLevel.Cancelled:
                    return Localization.Booking.RegistrationLevelCancelled;
                case RegistrationLevel.Skip:
                    return Localization.Booking.RegistrationLevelSkip;
                default:
                    // A value without its own case, None included, yields the enum name of None
                    // rather than a localized resource string.
                    return RegistrationLevel.None.ToString();
            }
        }
    }
}
