/*
 * Extension methods that translate between the entity records and the service-model types.
 * PopulateWithDiscount copies a discount's reason, rate and expiry onto a TEILNEHM record, and
 * GetAge computes whole years from a birthday. ToCommunicationEntry converts a KOMMUNIKATION row
 * into a ContactEntry, using ToCommunicationType to turn its single-letter kind into the enum;
 * ToKommunikationsArt maps back the other way. The account-holder helpers append an id suffix and
 * rely on Truncate to keep the result within 30 characters.
 */
namespace cyvivan.Connect.Privoria
{
  using ServiceStack;
  using System;
  using cyvivan.Connect.Privoria.Entities;
  using cyvivan.Connect.ServiceModel;

  public static class UserAccountMapping
  {
    public static void PopulateWithDiscount(this TEILNEHM t, DiscountDetails discount, int defaultDiscountMonths)
    {
      // A null discount clears all three fields; otherwise the expiry is set by the first matching
      // rule in order: pending review, explicit expiry, positive default months, then MINDATE.
      if (discount != null)
      {
        // An Id that does not parse as a short leaves ERM_GRUND at its previous value.
        if (short.TryParse(discount.Id, out short reasonId))
        {
          t.ERM_GRUND = reasonId;
        }

        // The rate is parsed from its text, so a rate that isn't a whole number within short range
        // leaves ERM_PROZ unchanged.
        if (short.TryParse(discount.Rate.ToString(), out short rate))
        {
          t.ERM_PROZ = rate;
        }

        // Comparing with true treats a missing PendingReview as not pending.
        if (discount.PendingReview == true)
        {
          t.ERM_ENDE = Constants.PENDING_DISCOUNT_EXPIRY;
          return;
        }

        if (discount.ExpiresAt.HasValue)
        {
          t.ERM_ENDE = discount.ExpiresAt.Value.Date;
          return;
        }

        if (defaultDiscountMonths > 0)
        {
          t.ERM_ENDE = DateTime.Today.AddMonths(defaultDiscountMonths).Date;
          return;
        }

        t.ERM_ENDE = Constants.MINDATE;
      }
      else
      {
        t.ERM_GRUND = 0;
        t.ERM_PROZ = 0;
        t.ERM_ENDE = Constants.MINDATE;
      }
    }

    public static int GetAge(this DateTime birthday)
    {
      DateTime today = DateTime.Today;
      int age = today.Year - birthday.Year;
      // If this year's birthday is still ahead of today, one year is taken off the plain year
      // difference.
      if (today < birthday.AddYears(age)) age--;
      return age;
    }

    public static ContactEntry ToCommunicationEntry(this KOMMUNIKATION kom)
    {
      return new ContactEntry
      {
        Id = kom.ID.ToString(),
        Value = kom.Wert,
        Label = kom.Bezeichner,
        Type = ToCommunicationType(kom.Art),
        PromotionalUse = kom.Druck.ToBool(),
        SortIndex = kom.Sort == null ? 1 : kom.Sort.Value
      };
    }

    public static ContactEntryType ToCommunicationType(this string art)
    {
      if (String.IsNullOrEmpty(art)) return ContactEntryType.unknown;

      // Trimming and upper-casing the code lets " e " map to email.
      switch (art.Trim().ToUpper())
      {
        case "T": return ContactEntryType.phone;
        case "M": return ContactEntryType.mobil;
        case "F": return ContactEntryType.fax;
        case "E": return ContactEntryType.email;
        case "W": return ContactEntryType.web;
        default: return ContactEntryType.unknown;
      }
    }

    public static string ToKommunikationsArt(this ContactEntryType type)
    {
      switch (type)
      {
        case ContactEntryType.email: return "E";
        case ContactEntryType.fax: return "F";
        case ContactEntryType.mobil: return "M";
        case ContactEntryType.phone: return "T";
        // Web and unknown both give an empty string, so web does not survive a round trip through
        // ToCommunicationType.
        default: return "";
      }
    }

    public static string ToWebLoginArt(this string emailOrUsername)
    {
      // Null gives "I", because the lifted comparison is false.
      return emailOrUsername?.Length > 50 ? "E" : "I";
    }

    public static string ToAccountHolderWithNR(this string accountHolderString, string id)
    {
      // For id 12345 the suffix " (12345)" is 8 characters long, so the holder is cut to 22
      // characters (19 plus "..."). An id long enough to leave fewer than 5 characters makes
      // Truncate throw, unless the holder is blank.
      var idSuffix = $" ({id})";
      // Truncate to 30 Chars in account holder string
      return accountHolderString.Truncate(30 - idSuffix.Length, true) + idSuffix;
    }

    public static string ToAccountHolderStringWithNr(this Person p)
    {
      return p.ToAccountHolderString().ToAccountHolderWithNR(p.Id.LocalId);
    }

    /// <summary>
    /// Truncate string to maximum Length
    /// </summary>
    /// <param name="input">A string</param>
    /// <param name="maxLength">Length to truncate input string</param>
    /// <param name="addEllipsis">Indicates if ellipsis string must added if input is truncated.</param>
    /// <returns>Truncated string if Length of input string is more than maxLength else return input itself</returns>
    public static string Truncate(this string input, int maxLength, bool addEllipsis = false)
    {
      // The blank check runs before the length check, so blank input never throws.
      if (String.IsNullOrWhiteSpace(input)) return String.Empty;

      if (addEllipsis && maxLength < 5)
        throw new ArgumentException("maxLenght should be more than 5 if ellipsis is added!");

      if (addEllipsis)
      {
        if (input.Length > maxLength)
          return input.Substring(0, maxLength - 3) + "...";
        else
          return input;
      }

      if (input.Length > maxLength)
        return input.Substring(0, maxLength);
      else
        return input;
    }
  }
}
