/*
 * Translates between the service model (registration levels, payment methods, course formats, bank
 * accounts) and the German status strings, flags and codes stored in the LISSY database. It also
 * reads the database version, preferring a version string already held in the context state, and
 * derives a fixed-length 15-character alphanumeric hash from a string and a key. The hash is built
 * only through the private Left, Mid and Right helpers, which clamp their arguments instead of
 * throwing. ZahlformContainer carries a payment form name, and LissyDataProvider is a
 * DataProviderBase built from a SQL dialect helper.
 */
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using System;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public static class Extensions
    {
        public static string ToJN(this bool value)
        {
            return value ? "J" : "N";
        }

        /// <summary>
        /// A null input counts as false and yields "N".
        /// </summary>
        public static string ToJN(this bool? input)
        {
            return input != null && (bool)input ? "J" : "N";
        }

        /// <summary>
        /// Returns false if either side is null. Otherwise a positive numeric bank Id equal to the
        /// account's Id decides a match at once. Failing that, it matches on account number plus
        /// bank code together, or on IBAN alone.
        /// </summary>
        public static bool IsEqual(this Bankkonten konto, BankAccount bank)
        {
            if (konto == null || bank == null)
                return false;
            // A non-numeric or non-positive Id skips the Id test and goes straight to the field
            // comparison.
            if (bank.Id.ToInt() > 0)
                if (bank.Id == konto.Id.ToString())
                    return true;

            return (konto.Kontonummer.RobustEquals(bank.AccountNumber) && konto.BLZ.RobustEquals(bank.BankCode)) ||
                konto.IBAN.RobustEquals(bank.Iban);
        }


        /// <summary>
        /// Only the major component is tested, so 20.0 and any 21.x both count.
        /// </summary>
        public static bool IsLissyNetV20(this IOrmLiteDbContext dbContext)
        {
            var dbVersion = dbContext.GetDbVersion();
            return dbVersion.Major >= 20;
        }

        /// <summary>
        /// System.Version compares component by component, so 20.1.10 passes, while a two-part 20.1
        /// ranks below 20.1.2.
        /// </summary>
        public static bool IsLissyNetV2012(this IOrmLiteDbContext dbContext)
        {
            return dbContext.GetDbVersion() >= new Version(20, 1, 2);
        }

        public static bool IsLissyNetV2014(this IOrmLiteDbContext dbContext)
        {
            return dbContext.GetDbVersion() >= new Version(20, 1, 4);
        }


        public static Version GetDbVersion(this IOrmLiteDbContext dbContext)
        {
            // A cached version string is used only if it is non-blank and parses as a Version. A
            // null context or state falls through to the database lookup below.
            if (!string.IsNullOrWhiteSpace(dbContext?.State?.DbVersion))
                if (Version.TryParse(dbContext?.State?.DbVersion, out var dbVersion))
                    return dbVersion;


            return LISSY.GeneralDbExtensions.GetLissyDbVersion(dbContext);
        }



        /// <summary>
        /// For Normal and Cancelled, the Invoice or CreditNote flag switches to the document
        /// wording. For example, Cancelled with Invoice gives "Storniert", without it "Abgemeldet".
        /// Reservation shares "Angemeldet" with Normal, and None or any other level throws.
        /// </summary>
        public static string ToStatus(this RegistrationLevel level, OrderDetailType orderDetailType)
        {
            switch (level)
            {
                case RegistrationLevel.Normal:
                    return orderDetailType.HasFlag(OrderDetailType.Invoice) || orderDetailType.HasFlag(OrderDetailType.CreditNote) ? "Ausgestellt" : "Angemeldet";
                case RegistrationLevel.WaitingList:
                    return "Warteliste";
                case RegistrationLevel.ProspectiveBuyer:
                    return "Interessentenliste";
                case RegistrationLevel.Reservation:
                    return "Angemeldet";
                case RegistrationLevel.Cancelled:
                    return orderDetailType.HasFlag(OrderDetailType.Invoice) || orderDetailType.HasFlag(OrderDetailType.CreditNote) ? "Storniert" : "Abgemeldet";
                default:
                    throw new NotSupportedException($"RegistrationLevel {level} currently not supported!");
            }
        }

        /// <summary>
        /// Presence gives 0 and Online 1, while Webinar and Blended share 2. Any other value yields
        /// -1.
        /// </summary>
        public static short ToDigitalTyp(this CourseExecutionType type)
        {
            switch (type) {
                case CourseExecutionType.Presence: return 0;
                case CourseExecutionType.Webinar: // fall through
                case CourseExecutionType.Blended: return 2;
                case CourseExecutionType.Online: return 1;
                default: return -1;
            }
        }


        /// <summary>
        /// Matching is exact and case-sensitive. Several statuses collapse to one level, so this is
        /// not the inverse of ToStatus.
        /// </summary>
        public static RegistrationLevel ToRegistrationLevel(this string status, InternalOrderDetail od = null, bool strict = true)
        {
            switch (status)
            {
                case "Angemeldet":
                    // The order detail decides whether "Angemeldet" is really a reservation.
                    // "Interessentenliste" below uses IsReservation rather than
                    // IsReservationRequest.
                    if (od.IsReservationRequest())
                        return RegistrationLevel.Reservation;
                    else
                        return RegistrationLevel.Normal;
                case "Reservierung":
                    return RegistrationLevel.Reservation;
                case "Warteliste":
                    return RegistrationLevel.WaitingList;
                case "Interessentenliste":
                    if (od.IsReservation())
                        return RegistrationLevel.Reservation;
                    else
                        return RegistrationLevel.ProspectiveBuyer;
                case "Abgemeldet":
                case "von Warteliste gelöscht":
                case "von Interessentenliste gelöscht":
                    return RegistrationLevel.Cancelled;
                case "Ausgestellt":
                    return RegistrationLevel.Normal;
                case "Storniert":
                    return RegistrationLevel.Cancelled;
                // A null or unrecognised status lands here. The strict default throws, and lenient
                // callers get None.
                default:
                    if (strict)
                        throw new NotSupportedException($"RegistrationLevel {status} currently not supported!");
                    return RegistrationLevel.None;
            }
        }

        /// <summary>
        /// Returns true only when the stored status differs from the desired level and that status
        /// may be raised. For example, "Warteliste" with desired Normal returns
        /// allowImplicitWaitingListUpgrade, and "Angemeldet" on a reservation request returns true.
        /// </summary>
        public static bool IsUpgradable(this string status, InternalOrderDetail od, Attendant desired, bool allowImplicitWaitingListUpgrade)
        {
            if (status == null)
                return false;

            // The default strict conversion is used, so an unrecognised status throws here before
            // reaching the switch.
            if (status.ToRegistrationLevel(od) == desired.RegistrationLevel)
                return false;


            switch (status)
            {
                case "Angemeldet":
                    if (od.IsReservationRequest())
                        return true;
                    else
                        return false;
                case "Reservierung":
                    return true;
                case "Warteliste":
                    return allowImplicitWaitingListUpgrade;
                case "Interessentenliste":
                    return true;

                case "von Warteliste gelöscht":
                case "von Interessentenliste gelöscht":
                // Known statuses not listed, such as "Abgemeldet", "Ausgestellt" and "Storniert",
                // are never upgradable.
                default:
                    return false;
            }
        }



        /// <summary>
        /// The container is always built without a Neuform. An unmapped method gives an empty
        /// Zahlform, which IsEmpty reports.
        /// </summary>
        public static ZahlformContainer ToZahlform(this PaymentMethod pm)
        {
            switch (pm)
            {
                case PaymentMethod.debit: return new ZahlformContainer("Abbuchung"); // == 1;
                case PaymentMethod.cash: return new ZahlformContainer("Barzahlung"); // == 4;
                case PaymentMethod.banktransfer: return new ZahlformContainer("Überweisung"); // == 2;
                case PaymentMethod.epayment: return new ZahlformContainer("Epayment"); // == 3;
                default: return new ZahlformContainer("");
            }
        }
        public static PaymentMethod ToPaymentMethod(this string zahlform, string neuform = null)
        {
            switch (zahlform)
            {
                case "Abbuchung": return PaymentMethod.debit; // "Abbuchung" => 1
                // Only "Barzahlung" looks at neuform. A Neuform of "Epayment" turns cash into
                // epayment.
                case "Barzahlung": if (neuform == "Epayment") return PaymentMethod.epayment; else return PaymentMethod.cash; // "Barzahlung" => 4
                case "Epayment": return PaymentMethod.epayment; // "Epayment" => 3
                case "Überweisung": return PaymentMethod.banktransfer; // "Überweisung" => 2
                default: return PaymentMethod.none;
            }
        }


        /// <summary>
        /// Null or empty input returns null. Otherwise the result is always exactly 15 characters
        /// from 0-9, A-Z and a-z, fixed by the input and the key.
        /// </summary>
        public static string CreateLISSYHash(this string input, string sCryptKey)
        {
            int i = 0;
            int j = 0;
            int k = 0;
            string psHash = "";
            int nPos = 0;
            int nRnd = 0;
            string sZeich = "";
            string sZeich2 = "";

            if (input.IsNullOrEmpty())
                return null;

            /* Ergebnis - Hash */
            psHash = "";
            // The input is repeated until it fills 15 characters, e.g. "abc" becomes
            // "abcabcabcabcabc". Longer input is cut to its first 15, so i ends at 15.
            do /* Hash - Basis berechnen */
            {
                psHash = psHash + Left(input, 15 - psHash.Length);
                i = psHash.Length;
            } while (!(i >= 15));
            if ((i > 15) || (i > 255))
                i = 15;

            // The starting positions come from the character codes of the last and first
            // characters, modulo 15.
            k = Mid(psHash, i - 1, 1)[0] % i;
            j = Mid(psHash, 1 - 1, 1)[0] % i;
            // j is always 11 places after k modulo 15, so it never equals k. Each pass swaps two
            // distinct characters and keeps the length at 15.
            for (nPos = 0; nPos < i; ++nPos)
            {
                k = (k + 7) % i;
                j = (k + 11) % i;
                sZeich = Mid(psHash, k, 1);
                sZeich2 = Mid(psHash, j, 1);
                if (k < j)
                    psHash = Left(psHash, k) + sZeich2 + Mid(psHash, k + 1, j - k - 1) + sZeich + Right(psHash, psHash.Length - j - 1);
                else
                    psHash = Left(psHash, j) + sZeich + Mid(psHash, j + 1, k - j - 1) + sZeich2 + Right(psHash, psHash.Length - k - 1);
            }

            nRnd = 0;
            // With the key "PW", the offset stays 0. Otherwise each key character adds its code
            // minus 48, so a digit key "123" gives 6, and % 100 keeps the sign of the sum. A null
            // key throws NullReferenceException at Length.
            if (sCryptKey != "PW")
            {
                for (nPos = 0; nPos < sCryptKey.Length; ++nPos)
                {
                    nRnd = nRnd + sCryptKey.Substring(nPos, 1)[0] - 48;
                }
                nRnd = nRnd % 100;
            }

            for (nPos = 0; nPos < i; ++nPos) /* keine undefinierten Zeichen! = 0..9, A..Z, a..z */
            {
                j = 0;
                // The sum is recomputed on every pass, because the previous pass replaced a
                // character. Each output character therefore depends on all earlier replacements.
                for (k = 0; k < i; ++k)
                {
                    j = j + Mid(psHash, k, 1)[0];
                }

                // For example, j=30 gives '0', j=50 gives 50%26=24, i.e. 'y', and j=100 gives
                // 100%26=22, i.e. 'W'. Values 47 to 87 inclusive map to lowercase.
                j = ((Mid(psHash, nPos, 1)[0] + j) % 128) + nRnd;
                if (j < 47) psHash = Left(psHash, nPos) + ((char)(j % 10 + 48)) + Right(psHash, psHash.Length - nPos - 1);
                else if (j > 87) psHash = Left(psHash, nPos) + ((char)(j % 26 + 65)) + Right(psHash, psHash.Length - nPos - 1);
                else psHash = Left(psHash, nPos) + ((char)(j % 26 + 97)) + Right(psHash, psHash.Length - nPos - 1);
            }

            return psHash;
        }

        /// <summary>
        /// Takes the first length characters, with length clamped to 0..input.Length. Null or empty
        /// input gives an empty string.
        /// </summary>
        private static string Left(this string input, int length)
        {
            if (input.IsNullOrEmpty())
                return string.Empty;

            var copyLength = length;

            var y = input.Length;
            copyLength = copyLength > y ? y : copyLength;
            copyLength = copyLength < 0 ? 0 : copyLength;

            return input.Substring(0, copyLength);
        }
        /// <summary>
        /// The position is 0-based and clamped into the string, and the length is cut at the end.
        /// Mid("abcde", 3, 5) gives "de", and a zero result length gives an empty string.
        /// </summary>
        private static string Mid(this string input, int pos, int length)
        {
            if (input.IsNullOrEmpty())
                return string.Empty;

            var copyLength = length;
            var copyPos = pos;

            var y = input.Length;
            copyPos = copyPos > y ? y : copyPos;
            copyPos = copyPos < 0 ? 0 : copyPos;
            copyLength = copyLength + copyPos > y ? y - copyPos : copyLength;
            copyLength = copyLength < 0 ? 0 : copyLength;
            if (copyLength == 0)
                return string.Empty;

            return input.Substring(copyPos, copyLength);
        }
        /// <summary>
        /// Takes the last length characters, clamped to 0..input.Length, so a negative length
        /// yields an empty string.
        /// </summary>
        private static string Right(this string input, int length)
        {
            if (input.IsNullOrEmpty())
                return string.Empty;
            var copyLength = length;

            var y = input.Length;
            copyLength = copyLength >= y ? y : copyLength;
            copyLength = copyLength < 0 ? 0 : copyLength;
            var copyPos = y - copyLength;

            return input.Substring(copyPos, copyLength);
        }
    }


    /// <summary>
    /// Holds the payment form name written for a PaymentMethod, plus an optional Neuform. Both are
    /// fixed at construction.
    /// </summary>
    public class ZahlformContainer
    {
        public readonly string Zahlform;
        public readonly string Neuform;

        public ZahlformContainer(string zahlform, string neuform = null)
        {
            Zahlform = zahlform;
            Neuform = neuform;
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Zahlform);
        }

        public override string ToString()
        {
            // A null Neuform prints as empty, giving e.g. "Zahlform: Abbuchung-".
            return $"Zahlform: {Zahlform}-{Neuform}";
        }
    }


    /// <summary>
    /// Adds nothing to DataProviderBase beyond passing the dialect helper to its constructor.
    /// </summary>
    public class LissyDataProvider : DataProviderBase
    {
        public LissyDataProvider(ISqlDialectHelper sqlDialectHelper)
            : base(sqlDialectHelper) { }
    }

}
