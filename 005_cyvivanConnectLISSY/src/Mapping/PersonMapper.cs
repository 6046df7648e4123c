/*
 * Converts between the LISSY address tables (an ADRESSEN row plus its KOMMUNIKATION_DATA row) and
 * the service's Person model, in both directions. ToPerson reads the rows into a new person and
 * lists every non-empty contact slot. PopulateWithPerson writes a person back: it normalizes
 * gender, refreshes the salutation, truncates fields to column widths and assigns contact entries
 * to slots. Both directions go through the shared static table of CommunicationMapper instances,
 * each binding one slot id and contact type to getter and setter delegates for the value and its
 * promotional-use flag.
 */
namespace cyvivan.Connect.LISSY.Mapping
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using ServiceInterface;
  using ServiceModel;
  using ServiceStack.Logging;
  using ServiceStack.OrmLite;

  /// <summary>
  /// TPerson needs a parameterless constructor because ToPerson creates the result with new
  /// TPerson; both mapping methods are virtual so subclasses can extend them.
  /// </summary>
  internal class PersonMapper<TPerson>
    where TPerson : Person, new()
  {
    /// <summary>
    /// Being static in a generic class, there is one logger per constructed TPerson type, not one
    /// shared by all.
    /// </summary>
    protected static ILog log = LogManager.GetLogger(typeof(PersonMapper<TPerson>));

    /// <summary>
    /// A dictionary of all <see cref="ICommunicationMapper"/>, keyed by they <see cref="ICommunicationMapper.Id">id</see> as string.
    /// </summary>
    private static readonly Dictionary<string, ICommunicationMapper> s_communicationMappersDictionary = new Dictionary<string, ICommunicationMapper>
      {
        { "1", new CommunicationMapper("1", false, ContactEntryType.phone, (a, k) => a.TELEFON, (a, k, s) => a.TELEFON = s, (a, k) => k.TELEFON1_USE, (a, k, s) => k.TELEFON1_USE = s) },
        { "2", new CommunicationMapper("2", false, ContactEntryType.phone, (a, k) => a.TELEFON2, (a, k, s) => a.TELEFON2 = s, (a, k) => k.TELEFON2_USE, (a, k, s) => k.TELEFON2_USE = s) },
        { "6", new CommunicationMapper("6", true, ContactEntryType.phone, (a, k) => k.TELEFON3, (a, k, s) => k.TELEFON3 = s, (a, k) => k.TELEFON3_USE, (a, k, s) => k.TELEFON3_USE = s) },
        { "7", new CommunicationMapper("7", true, ContactEntryType.phone, (a, k) => k.TELEFON4, (a, k, s) => k.TELEFON4 = s, (a, k) => k.TELEFON4_USE, (a, k, s) => k.TELEFON4_USE = s) },
        { "8", new CommunicationMapper("8", true, ContactEntryType.phone, (a, k) => k.TELEFON5, (a, k, s) => k.TELEFON5 = s, (a, k) => k.TELEFON5_USE, (a, k, s) => k.TELEFON5_USE = s) },
        { "9", new CommunicationMapper("9", true, ContactEntryType.phone, (a, k) => k.TELEFON6, (a, k, s) => k.TELEFON6 = s, (a, k) => k.TELEFON6_USE, (a, k, s) => k.TELEFON6_USE = s) },
        { "4", new CommunicationMapper("4", false, ContactEntryType.fax, (a, k) => a.FAX, (a, k, s) => a.FAX = s, (a, k) => k.FAX1_USE, (a, k, s) => k.FAX1_USE = s) },
        { "10", new CommunicationMapper("10", true, ContactEntryType.fax, (a, k) => k.FAX2, (a, k, s) => k.FAX2 = s, (a, k) => k.FAX2_USE, (a,k, s) => k.FAX2_USE = s) },
        { "11", new CommunicationMapper("11", true, ContactEntryType.fax, (a, k) => k.FAX3, (a, k, s) => k.FAX3 = s, (a, k) => k.FAX3_USE, (a,k, s) => k.FAX3_USE = s) },
        { "12", new CommunicationMapper("12", true, ContactEntryType.fax, (a, k) => k.FAX4, (a, k, s) => k.FAX4 = s, (a, k) => k.FAX4_USE, (a,k, s) => k.FAX4_USE = s) },
        { "5", new CommunicationMapper("5", false, ContactEntryType.email, (a, k) => a.EMAIL, (a, k, s) => a.EMAIL = s, (a, k) => k.EMAIL1_USE, (a, k, s) => k.EMAIL1_USE = s) },
        { "13", new CommunicationMapper("13", true, ContactEntryType.email, (a, k) => k.EMAIL2, (a, k, s) => k.EMAIL2 = s, (a, k) => k.EMAIL2_USE, (a, k, s) => k.EMAIL2_USE = s) },
        { "14", new CommunicationMapper("14", true, ContactEntryType.email, (a, k) => k.EMAIL3, (a, k, s) => k.EMAIL3 = s, (a, k) => k.EMAIL3_USE, (a, k, s) => k.EMAIL3_USE = s) },
        { "3", new CommunicationMapper("3", false, ContactEntryType.mobil, (a, k) => a.HANDY, (a, k, s) => a.HANDY = s, (a, k) => k.HANDY_USE, (a, k, s) => k.HANDY_USE = s) },
        { "15", new CommunicationMapper("15", true, ContactEntryType.web, (a, k) => k.INTERNET, (a, k, s) => k.INTERNET = s, (a, k) => k.INTERNET_USE, (a, k, s) => k.INTERNET_USE = s) },
      };

    /// <summary>
    /// Builds a person from one address row; komAd and webLogin may be null, which leaves contact
    /// slots that live on KOMMUNIKATION_DATA out and UserName null.
    /// </summary>
    public virtual TPerson ToPerson(cyvivanConnectState state, ADRESSEN adresse, KOMMUNIKATION_DATA komAd, WEB_LOGINS webLogin = null)
    {
      var gender = CleanUpGender(adresse.GESCHLECHT);

      // Companies always get Gender "F", but Salutation is built from the cleaned GESCHLECHT
      // value, not from that override.
      var p = new TPerson
                {
                  Barred = StringHelper.ToBoolean(adresse.ASPERRE),
                  BarredDueTo = null,
                  CareOf = adresse.NAMENSZUSATZ,
                  City = adresse.ORT,
                  Country = adresse.LAND,
                  Culture = null,
                  DefaultDiscountDetail = null,
                  DisplayName = adresse.DisplayName,
                  UserName = webLogin?.USERNAME,
                  FirstName = adresse.VORNAME,
                  Gender = adresse.IsCompany() ? "F" : gender,
                  Id = new GlobalId(state.VendorId, adresse.GetGlobalIdType(), adresse.Id),
                  Language = null,
                  LastName = adresse.NAME,
                  LevelOfEducation = -1,
                  Nationality = null,
                  Number = adresse.NUMMER,
                  PostalCode = adresse.PLZ,
                  Salutation = CreateDefaultSalutation(gender, adresse.NAME, adresse.VORNAME, adresse.TITEL),
                  State = null,
                  Street = adresse.STRASSE,
                  TimeZone = null,
                  Title = adresse.TITEL
                };

      // Called only after Street has been assigned from STRASSE.
      p.ParseStreet();

      // Without a birth date the person keeps whatever default DateOfBirth TPerson has.
      if (adresse.GEBDAT.HasValue)
      {
        p.DateOfBirth = adresse.GEBDAT.Value;
      }

      p.ContactInformation = new List<ContactEntry>();
      // A slot is skipped when its backing row is null or its raw value is null or empty, so ids
      // in the list can have gaps, e.g. "1", "5", "13".
      foreach (var contact in s_communicationMappersDictionary.Values.Where(x => !x.IsEmpty(adresse, komAd)))
      {
        // SortIndex counts the entries already added plus one, so the emitted entries are numbered
        // 1, 2, 3 in the order the dictionary yields its mappers.
        var entry = new ContactEntry
                       {
                         Id = contact.Id,
                         Label = string.Empty,
                         Type = contact.ContactType,
                         Value = contact.GetValue(adresse, komAd),
                         PromotionalUse = contact.GetPromotionalUse(adresse, komAd),
                         SortIndex = p.ContactInformation.Count + 1
                       };
        p.ContactInformation.Add(entry);
      }

      return p;
    }

    /// <summary>
    /// Writes a person back into the address and communication rows, mutating the person's gender,
    /// salutation and contact entries along the way.
    /// </summary>
    public virtual void PopulateWithPerson(IOrmLiteDbContext dbContext, PromotionalUseStrategy promotionalUseStrategy, ADRESSEN ad, KOMMUNIKATION_DATA adKom, Person p, SetAccountOptions options = null)
    {
      var gender = CleanUpGender(p.Gender);
      // Read before GESCHLECHT is overwritten below, so a gender change can still be detected.
      var oldGender = ad.GESCHLECHT?.ToUpper();
      if (ad.IsCompany() || p.IsCompany())
      {
        // If either side is a company, person, local variable and row all end up as "F".
        p.Gender = gender = ad.GESCHLECHT = "F";
      }
      else
      {
        // An unrecognized gender is stored as null, because CleanUpGender returns null for it.
        ad.GESCHLECHT = gender;
      }

      // True if gender or any name part differs from the row, ignoring case; this has to run
      // before the name columns are overwritten below.
      var oldName = !string.Equals(oldGender, gender, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(ad.NAME, p.LastName, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(ad.VORNAME, p.FirstName, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(ad.TITEL, p.Title, StringComparison.OrdinalIgnoreCase);

      // The salutation is regenerated when the name changed or none was given, otherwise a
      // caller-supplied one is kept.
      if (oldName || string.IsNullOrWhiteSpace(p.Salutation))
      {
        p.Salutation = CreateDefaultSalutation(p.Gender, p.LastName, p.FirstName, p.Title);
      }
      // ANREDE only changes when a prefix can be split off the salutation; on failure the old
      // value stays.
      if (oldName || string.IsNullOrWhiteSpace(ad.ANREDE))
      {
        if (TryGetSalutationPrefix(p, out var salutationPrefix))
        {
          ad.ANREDE = salutationPrefix;
        }
      }

      // Each value is cut to its column width before being stored.
      ad.VORNAME = StringHelper.Truncate(p.FirstName, 248);
      ad.NAME = StringHelper.Truncate(p.LastName, 248);
      ad.TITEL = StringHelper.Truncate(p.Title, 20);
      ad.NAMENSZUSATZ = StringHelper.Truncate(p.CareOf, 50);
      ad.STRASSE = StringHelper.Truncate($"{p.Street} {p.StreetNumber}", 248);
      ad.PLZ = StringHelper.Truncate(p.PostalCode, 10);
      ad.ORT = StringHelper.Truncate(p.City, 248);
      ad.LAND = StringHelper.Truncate(p.Country, 10);
      ad.SetBirthday(p.DateOfBirth, options?.AllowDeleteOfDateOfBirth);
      if (dbContext != null)
      {
        // The age group is recomputed only when a database context is available.
        ad.ALTERSGRUPPE = dbContext.Connection.Altersgruppe(ad);
      }

      var latestId = 0;
      // One counter per contact type, indexed by the enum's integer value; the array is sized to
      // the largest value plus one.
      var latestTypeId = new int[System.Enum.GetValues(typeof(ContactEntryType)).Cast<int>().Max() + 1];
      if (p.ContactInformation.NotNullOrEmpty())
      {
        // New entries (key 0) come before existing ones, each group ordered by SortIndex, so new
        // contacts claim the lowest slots of their type.
        foreach (var contact in p.ContactInformation.OrderBy(x => !x.IsNew() ? 1 : 0).ThenBy(x => x.SortIndex))
        {
          // The counter tells how many slots of this type are already used; the nth contact of a
          // type gets the nth mapper of that type, e.g. the second phone gets slot "2".
          var sameTypeId = latestTypeId[(int)contact.Type];
          var freeMapper = s_communicationMappersDictionary.Values
                                                           .Where(m => m.ContactType == contact.Type)
                                                           .Skip(sameTypeId)
                                                           .FirstOrDefault();
          // There are six phone, four fax, three email, one mobile and one web slot; a seventh
          // phone finds no mapper, is logged and keeps its old Id and SortIndex.
          if (freeMapper == null)
          {
            log.WarnFormat("No more mappers available for contact {0}", contact);
            continue;
          }

          // A deleted contact still uses up its slot and clears it, so later contacts of the same
          // type do not move into it.
          if (contact.DbChangeAction == DbChangeAction.delete)
          {
            freeMapper.SetValue(ad, adKom, null);
            freeMapper.SetPromotionalUse(ad, adKom, false);
          }
          else
          {
            freeMapper.SetValue(ad, adKom, contact.Value);
            // The value is always written; the strategy decides the contact's flag and whether the
            // flag is written to the row.
            switch (promotionalUseStrategy)
            {
              case PromotionalUseStrategy.None:
                // nothing to do here
                break;
              // Keeps the flag the caller sent only while the value is non-blank, and always
              // writes it.
              case PromotionalUseStrategy.PreventPromotionalUseForEmptyContact:
                contact.PromotionalUse &= !string.IsNullOrWhiteSpace(contact.Value); // Voraussetzung: Value wird vor dem PromotionalUse gesetzt
                freeMapper.SetPromotionalUse(ad, adKom, contact.PromotionalUse);
                break;
              // Sets the flag from whether a value exists, but writes it only for inserted
              // contacts, so existing rows keep their stored flag.
              case PromotionalUseStrategy.AutoCompleteForNewUsers:
                contact.PromotionalUse = !string.IsNullOrWhiteSpace(contact.Value);
                if (contact.DbChangeAction == DbChangeAction.insert)
                {
                  freeMapper.SetPromotionalUse(ad, adKom, contact.PromotionalUse);
                }
                break;
              // Forces the flag to false, writing it only for inserted contacts.
              case PromotionalUseStrategy.Disable:
                contact.PromotionalUse = false;
                if (contact.DbChangeAction == DbChangeAction.insert)
                {
                  freeMapper.SetPromotionalUse(ad, adKom, contact.PromotionalUse);
                }
                break;
              default:
                throw new NotSupportedException($"PromotionalUse '{promotionalUseStrategy}' is not supported.");
            }
          }

          // The counter advances for deleted and written contacts alike.
          latestTypeId[(int)contact.Type]++;
          // The entry is renumbered to its slot id and to a SortIndex of 1, 2, 3 in processing
          // order, before CompleteAction runs.
          contact.Id = freeMapper.Id;

          contact.SortIndex = ++latestId;

          contact.CompleteAction();
        }
      }
    }

    /// <summary>
    /// Upper-cases the input and accepts only M, W, D, F or X, e.g. "w" becomes "W"; null, empty or
    /// any other text such as "male" gives null.
    /// </summary>
    public static string CleanUpGender(string input)
    {
      string retGender = (input ?? string.Empty).ToUpper();
      if (retGender == "M" || retGender == "W" || retGender == "D" || retGender == "F" || retGender == "X")
      {
        return retGender;
      }

      return null;
    }

    /// <summary>
    /// Chooses a German salutation text; gender is matched case-insensitively and the title is
    /// placed before the name through StringHelper.AddTrailingWhitespace.
    /// </summary>
    public static string CreateDefaultSalutation(string gender, string lastName, string firstName, string title)
    {
      // Without a last name the result is "Guten Tag" with title and first name, trimmed, whatever
      // the gender.
      if (string.IsNullOrWhiteSpace(lastName))
      {
        return ("Guten Tag " + StringHelper.AddTrailingWhitespace(title) + firstName).Trim();
      }

      switch ((gender ?? string.Empty).ToUpper())
      {
        case "M":
          return "Sehr geehrter Herr " + StringHelper.AddTrailingWhitespace(title) + lastName;
        case "W":
          return "Sehr geehrte Frau " + StringHelper.AddTrailingWhitespace(title) + lastName;
        case "F":
          return "Sehr geehrte Damen und Herren";
        default:
          // D, X and unknown genders fall through here: with no first name the result is plain
          // "Guten Tag", otherwise title, first and last name follow.
          if (string.IsNullOrWhiteSpace(firstName))
          {
            return "Guten Tag";
          }

          break;
      }

      return "Guten Tag " + StringHelper.AddTrailingWhitespace(title) + StringHelper.AddTrailingWhitespace(firstName) + lastName;
    }

    /// <summary>
    /// Splits the salutation into the part before the person's name, trying the longest known name
    /// suffix first; the prefix is trimmed and cut to 50 characters.
    /// </summary>
    internal static bool TryGetSalutationPrefix(Person p, out string prefix)
    {
      if (string.IsNullOrWhiteSpace(p?.Salutation))
      {
        prefix = null;
        return false;
      }

      // Example: Salutation "Sehr geehrter Herr Dr. Muster" with Title "Dr.", no first name and
      // LastName "Muster" fails here ("Dr.  Muster" has two spaces), matches the next check
      // through " Muster" and gives the prefix "Sehr geehrter Herr Dr.".
      if (p.Salutation.EndsWith(p.Title + " " + p.FirstName + " " + p.LastName))
      {
        prefix = StringHelper.Truncate(p.Salutation.Substring(0, p.Salutation.Length - (p.Title + " " + p.FirstName + " " + p.LastName).Length).Trim(), 50);
        return true;
      }

      if (p.Salutation.EndsWith(p.FirstName + " " + p.LastName))
      {
        prefix = StringHelper.Truncate(p.Salutation.Substring(0, p.Salutation.Length - (p.FirstName + " " + p.LastName).Length).Trim(), 50);
        return true;
      }

      // The non-blank check is needed because every string ends with an empty last name.
      if (!string.IsNullOrWhiteSpace(p.LastName) && p.Salutation.EndsWith(p.LastName))
      {
        prefix = StringHelper.Truncate(p.Salutation.Substring(0, p.Salutation.Length - p.LastName.Length).Trim(), 50);
        return true;
      }

      prefix = null;
      return false;
    }

    /// <summary>
    /// Binds one contact slot to delegates that read and write its value and its promotional-use
    /// flag on the two rows.
    /// </summary>
    public class CommunicationMapper : ICommunicationMapper
    {
      /// <summary>
      /// True when the value lives on KOMMUNIKATION_DATA rather than ADRESSEN; IsEmpty checks that
      /// row for null.
      /// </summary>
      private bool _isKomm;
      private Func<ADRESSEN, KOMMUNIKATION_DATA, string> valueGetter;
      private Action<ADRESSEN, KOMMUNIKATION_DATA, string> valueSetter;
      private Func<ADRESSEN, KOMMUNIKATION_DATA, string> promotionalUseGetter;
      private Action<ADRESSEN, KOMMUNIKATION_DATA, string> promotionalUseSetter;

      public CommunicationMapper(string id, bool isKomm, ContactEntryType type, Func<ADRESSEN, KOMMUNIKATION_DATA, string> valueGetter, Action<ADRESSEN, KOMMUNIKATION_DATA, string> valueSetter, Func<ADRESSEN, KOMMUNIKATION_DATA, string> promotionalUseGetter, Action<ADRESSEN, KOMMUNIKATION_DATA, string> promotionalUseSetter)
      {
        Id = id;
        _isKomm = isKomm;
        ContactType = type;
        this.valueGetter = valueGetter;
        this.valueSetter = valueSetter;
        this.promotionalUseGetter = promotionalUseGetter;
        this.promotionalUseSetter = promotionalUseSetter;
      }

      public string GetValue(ADRESSEN ad, KOMMUNIKATION_DATA kom)
      {
        return StringHelper.SafeTrim(valueGetter(ad, kom));
      }

      public void SetValue(ADRESSEN ad, KOMMUNIKATION_DATA kom, string value)
      {
        valueSetter(ad, kom, StringHelper.SafeTrim(value));
      }

      /// <summary>
      /// The flag is read from the communication row for every slot, so a null row means false even
      /// for slots whose value is on ADRESSEN.
      /// </summary>
      public bool GetPromotionalUse(ADRESSEN ad, KOMMUNIKATION_DATA kom)
      {
        if (kom == null)
        {
          return false;
        }

        return StringHelper.ToBoolean(promotionalUseGetter(ad, kom));
      }

      /// <summary>
      /// The flag is converted with ToJN before being stored; with no communication row nothing is
      /// written.
      /// </summary>
      public void SetPromotionalUse(ADRESSEN ad, KOMMUNIKATION_DATA kom, bool value)
      {
        if (kom == null)
        {
          return;
        }

        promotionalUseSetter(ad, kom, value.ToJN());
      }

      public bool IsEmpty(ADRESSEN ad, KOMMUNIKATION_DATA kom)
      {
        if (_isKomm && kom == null)
        {
          return true;
        }

        if (!_isKomm && ad == null)
        {
          return true;
        }

        // Checks the untrimmed value, so a value of only spaces counts as present here although
        // GetValue returns it trimmed.
        return string.IsNullOrEmpty(valueGetter(ad, kom));
      }

      public string Id { get; private set; }
      public ContactEntryType ContactType { get; private set; }
    }

    /// <summary>
    /// Contract the mapping methods use to reach each contact slot without knowing which row or
    /// column holds it.
    /// </summary>
    public interface ICommunicationMapper
    {
      string Id { get; }
      ContactEntryType ContactType { get; }
      string GetValue(ADRESSEN ad, KOMMUNIKATION_DATA kom);
      void SetValue(ADRESSEN ad, KOMMUNIKATION_DATA kom, string value);
      bool GetPromotionalUse(ADRESSEN ad, KOMMUNIKATION_DATA kom);
      void SetPromotionalUse(ADRESSEN ad, KOMMUNIKATION_DATA kom, bool value);
      bool IsEmpty(ADRESSEN ad, KOMMUNIKATION_DATA kom);
    }
  }
}
