/*
 * Links ADRESSEN rows to participant (TEILNEHMER_DATA) and lecturer (DOZENTEN_DATA) records
 * through OrmLite. The GetOrCreate methods look up the linked record by the address's TEILN_ID or
 * DOZENT_ID. When there is none, they build one with a fresh id, write that id back into the
 * address, update the address and insert the new record, then add communication and note rows. The
 * Populate methods copy personal fields between an address and an IPerson in either direction.
 * GetAdresse and CreateAdresse build and save an address from a TEILNEHMER. Altersgruppe and
 * Anrede derive an age group and a salutation.
 */
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.LISSY.Mapping;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY {
  public static class TeilnehmerExtensions {

    /// <summary>
    /// Builds a participant with a fresh id, a number from the TEILNP_NR sequence passed through
    /// Truncate(20), AKTIV J and the block and field flags set to N. With save false, nothing is
    /// written and the caller must insert it.
    /// </summary>
    public static TEILNEHMER_DATA CreateTeilnehmerSceleton(
      this IOrmLiteDbContext dbContext, bool save = true
    ) {
      var teilnehmer = new TEILNEHMER_DATA {
        Id = dbContext.GetNextId(1),
        ROWID = Guid.NewGuid(),
                FIRMA_ID = 0,
                NR = dbContext.GenerateNumber("TEILNP_NR").Truncate(20),
                AKTIV = "J",
                SPERRE = "N",
                ASPERRE = "N",
                FELD19 = "N",
                FELD20 = "N",
      };
      if (save) {
        dbContext.Connection.Insert(teilnehmer);
      }
      return teilnehmer;
    }

    public static TEILNEHMER_DATA GetTeilnehmer(this IOrmLiteDbContext db, ADRESSEN adresse) {
      TEILNEHMER_DATA teiln = null;
      // Returns null when TEILN_ID is null, zero or negative, or when no row has that id. It never
      // creates a record.
      if (adresse.TEILN_ID.HasValue && adresse.TEILN_ID > 0)
        teiln = db.Connection.SingleById<TEILNEHMER_DATA>(adresse.TEILN_ID);
      return teiln;
    }

    /// <summary>
    /// The configure callback runs after the new participant and the address are linked and
    /// numbered but before either is written, so its changes are saved by the Update and Insert
    /// that follow.
    /// </summary>
    public static TEILNEHMER_DATA GetOrCreateTeilnehmer(this IOrmLiteDbContext db, ADRESSEN adresse, Action<ADRESSEN, TEILNEHMER_DATA> configure = null) {
      var teiln = db.GetTeilnehmer(adresse);
      if (teiln == null) {
        teiln = db.CreateTeilnehmer(adresse);
        // CreateTeilnehmer leaves NR null for company addresses, so a number is generated here.
        // For a person, NR comes from adresse.NUMMER and is generated only if that is empty.
        if (string.IsNullOrEmpty(teiln.NR))
          teiln.NR = db.GenerateNumber("TEILNP_NR");

        // An address with a blank number adopts the participant number, so both carry the same NR.
        if (string.IsNullOrWhiteSpace(adresse.NUMMER))
          adresse.NUMMER = teiln.NR;

        configure?.Invoke(adresse, teiln);

        // The address is updated because CreateTeilnehmer set its TEILN_ID to the new participant
        // id. Without this update the link would not be stored.
        db.Connection.Update(adresse);
        db.Connection.Insert(teiln);
        db.GetOrCreateKommunikation(adresse);
        // Calls SetNotizPlain with the new participant id and empty text.
        db.SetNotizPlain(teiln.Id, "", false, "");
      }
      return teiln;
    }

    /// <summary>
    /// Follows the same flow as GetOrCreateTeilnehmer for lecturers, without a configure hook. The
    /// address-number check uses IsNullOrEmpty, so a whitespace-only NUMMER is kept here, whereas
    /// the participant path replaces it.
    /// </summary>
    public static DOZENTEN_DATA GetOrCreateDozent(this IOrmLiteDbContext db, ADRESSEN adresse) {
      DOZENTEN_DATA doz = null;
      if (adresse.DOZENT_ID.HasValue && adresse.DOZENT_ID > 0)
        doz = db.Connection.SingleById<DOZENTEN_DATA>(adresse.DOZENT_ID);
      if (doz == null) {
        doz = db.CreateDozent(adresse);
        // CreateDozent copies adresse.NUMMER, so a number is generated from the DOZENTP_NR
        // sequence only when the address had none, and it is then given back to the address.
        if (string.IsNullOrEmpty(doz.NR))
          doz.NR = db.GenerateNumber("DOZENTP_NR");
        if (string.IsNullOrEmpty(adresse.NUMMER))
          adresse.NUMMER = doz.NR;
        db.Connection.Update(adresse);
        db.Connection.Insert(doz);
        db.GetOrCreateKommunikation(adresse);
        db.SetNotizPlain(doz.Id, "", false, "");
      }
      return doz;
    }


    /// <summary>
    /// Create participant record. This is used for individual participants.
    /// </summary>
    /// <param name="adresse">The anchor record</param>
    /// <returns></returns>
    private static TEILNEHMER_DATA CreateTeilnehmer(this IOrmLiteDbContext db, ADRESSEN adresse, int next_id_batch_size = 1) {
      // An address counts as a company when FIRMA_ID is above 0, and null counts as 0. For
      // example, FIRMA_ID 17 gives a participant with NR null and the placeholder ANM_INFO.
      var isCompany = adresse.FIRMA_ID.GetValueOrDefault(0) > 0;
      var teiln = new TEILNEHMER_DATA {
        Id = db.GetNextId(next_id_batch_size), // pk
        FIRMA_ID = 0,
        NR = isCompany ? null : adresse.NUMMER,
        AKTIV = adresse.AKTIV.WithDefault("J"),
        ROWID = Guid.NewGuid()
      };
      // Changes the passed address so its TEILN_ID points at the new id. The caller must save the
      // address for the link to persist.
      adresse.TEILN_ID = teiln.Id; // fk to participant db

      if (isCompany) {
        teiln.ANM_INFO = "Platzhalter für Firmenanmeldung";
      }
      return teiln;
    }


    /// <summary>
    /// Create lecturer record.
    /// </summary>
    /// <param name="adresse">The anchor record</param>
    /// <returns></returns>
    private static DOZENTEN_DATA CreateDozent(this IOrmLiteDbContext db, ADRESSEN adresse, int next_id_batch_size = 1) {
      var doz = new DOZENTEN_DATA {
        Id = db.GetNextId(next_id_batch_size), // pk
        NR = adresse.NUMMER,
        FIRMA_ID = 0,
        ROWID = Guid.NewGuid()
      };
      // As with participants, the link to the lecturer lives only in the in-memory address until
      // the caller updates it.
      adresse.DOZENT_ID = doz.Id; // fk to lecturer db
      return doz;
    }

    /// <summary>
    /// Copies address fields onto the person. Gender is copied only for non-company addresses, and
    /// NAMENSZUSATZ goes to ADRZUSATZ.
    /// </summary>
    public static void PopulateWithAdresse(this IPerson teiln, ADRESSEN adresse) {
      teiln.ANREDE = adresse.ANREDE;
      if (!adresse.IsCompany())
        teiln.GESCHLECHT = adresse.GESCHLECHT;
      teiln.TITEL = adresse.TITEL;
      teiln.VORNAME = adresse.VORNAME;
      teiln.NAME = adresse.NAME;
      teiln.AKTIV = adresse.AKTIV;
      teiln.AKTIV_GRUND = adresse.AKTIV_GRUND;
      teiln.ORT = adresse.ORT;
      teiln.PLZ = adresse.PLZ;
      teiln.STRASSE = adresse.STRASSE;
      teiln.LAND = adresse.LAND;
      teiln.ADRZUSATZ = adresse.NAMENSZUSATZ;
      teiln.GEBDAT = adresse.GEBDAT;
      teiln.HANDY = adresse.HANDY;
      teiln.TELEFON = adresse.TELEFON;
      teiln.TELEFON2 = adresse.TELEFON2;
      teiln.EMAIL = adresse.EMAIL;
      teiln.FAX = adresse.FAX;
    }

    /// <summary>
    /// Sets the TEILN_ID link before copying the personal fields.
    /// </summary>
    public static void PopulateWithTeiln(this ADRESSEN adresse, TEILNEHMER tn) {
      adresse.TEILN_ID = tn.Id;
      PopulateWithTeilDoz(adresse, tn);
    }

    /// <summary>
    /// Copies in the opposite direction to PopulateWithAdresse, but ADRZUSATZ is not copied back
    /// into NAMENSZUSATZ. Gender is again skipped for companies.
    /// </summary>
    public static void PopulateWithTeilDoz(this ADRESSEN adresse, IPerson tn) {
      adresse.ANREDE = tn.ANREDE;
      if (!adresse.IsCompany())
        adresse.GESCHLECHT = tn.GESCHLECHT;
      adresse.TITEL = tn.TITEL;
      adresse.VORNAME = tn.VORNAME;
      adresse.NAME = tn.NAME;
      adresse.AKTIV = tn.AKTIV;
      adresse.AKTIV_GRUND = tn.AKTIV_GRUND;
      adresse.ORT = tn.ORT;
      adresse.PLZ = tn.PLZ;
      adresse.STRASSE = tn.STRASSE;
      adresse.LAND = tn.LAND;
      adresse.GEBDAT = tn.GEBDAT;
      adresse.HANDY = tn.HANDY;
      adresse.TELEFON = tn.TELEFON;
      adresse.TELEFON2 = tn.TELEFON2;
      adresse.EMAIL = tn.EMAIL;
      adresse.FAX = tn.FAX;
    }

    /// <summary>
    /// Holds whether a value changed, with its old and new values. ToString gives a German text
    /// naming both values when Changed is true, and a no-change text otherwise.
    /// </summary>
    public class UpdateInfo<T> {
      public UpdateInfo(bool changed, T oldValue, T newValue) {
        this.Changed = changed;
        this.OldValue = oldValue;
        this.NewValue = newValue;
      }
      public bool Changed { get; set; } = false;
      public T OldValue { get; set; }
      public T NewValue { get; set; }

      public override string ToString() {
        if (this.Changed)
          return $@"Änderung von ""{this.OldValue}"" auf ""{this.NewValue}""";
        else
          return @"Keine Änderung";
      }
    }
    /// <summary>
    /// Applies newValue through the setter only when it is non-empty and differs from oldValue by
    /// StringHelper.RobustEquals, so an empty newValue never clears a field. For example, old
    /// "Berlin" and new "" give Changed false and leave the field untouched.
    /// </summary>
    private static UpdateInfo<string> ChangeEntry(string oldValue, string newValue, Action<string> setNewValue) {
      if (!(string.IsNullOrEmpty(newValue) || StringHelper.RobustEquals(oldValue, newValue))) {
        setNewValue(newValue);
        return new UpdateInfo<string>(true, oldValue, newValue);
      }
      return new UpdateInfo<string>(false, oldValue, newValue);
    }

    public static ADRESSEN GetAdresse(
      this IOrmLiteDbContext db, TEILNEHMER teilnehmer) {
      // Takes the first address whose TEILN_ID matches. If there is none, a new address is created
      // and saved instead of returning null.
      var adresse = db.Connection.Select<ADRESSEN>(adr => adr.TEILN_ID == teilnehmer.Id).FirstOrDefault();
      if (adresse == null)
        adresse = db.CreateAdresse(teilnehmer);
      return adresse;
    }

    public static ADRESSEN CreateAdresse(
      this IOrmLiteDbContext db, TEILNEHMER teilnehmer) {
      // CreateAdresseSkeleton supplies the base record. PopulateWithTeiln then sets TEILN_ID and
      // the personal fields.
      var adresse = db.CreateAdresseSkeleton();
      adresse.PopulateWithTeiln(teilnehmer);
      adresse.BEMERKUNG = "Der Datensatz wurde automatisch aus einem Teilnehmerdatensatz erstellt.";
      // The participant's NR becomes the address number only if the skeleton left it blank.
      if (string.IsNullOrWhiteSpace(adresse.NUMMER))
        adresse.NUMMER = teilnehmer.NR;
      // When a first name is present, a gender that is blank or longer than one character is set
      // to null, so only single-character codes remain. For example, "male" becomes null and "m"
      // stays.
      if (!string.IsNullOrWhiteSpace(adresse.VORNAME))
        if (string.IsNullOrWhiteSpace(adresse.GESCHLECHT) || adresse.GESCHLECHT.Length > 1) {
          adresse.GESCHLECHT = default;
        }
      // A missing salutation is built from the participant's gender, surname, first name and
      // title.
      if (string.IsNullOrWhiteSpace(adresse.ANREDE))
        adresse.ANREDE = PersonMapper<Person>.CreateDefaultSalutation(
          teilnehmer.GESCHLECHT, teilnehmer.NAME, teilnehmer.VORNAME, teilnehmer.TITEL);
      // The new address is saved and committed in its own write transaction.
      using (var trans = db.BeginTransaction(DbTransactionScope.NewWriteTransaction)) {
        db.Connection.Save(adresse);
        trans.Commit();
      }
      return adresse;
    }

    /// <summary>
    /// Ermittelt die LISSY-Altersgruppe, gibt 0zurück, falls es die AlterGruppe nicht gibt!
    /// </summary>
    /// <param name="db"></param>
    /// <param name="ad"></param>
    /// <returns></returns>
    public static short Altersgruppe(this IDbConnection db, ADRESSEN ad) {
      // When ALT is missing, it is derived from GEBDAT and written back into the passed address,
      // so the caller's object changes even if no group is found.
      if (!ad.ALT.HasValue) {
        if (ad.GEBDAT.HasValue) {
          ad.ALT = (short)ad.GEBDAT.Value.GetAge();
        }
      }
      if (ad.ALT.HasValue && db != null) {
        // Finds the age group whose inclusive range ALT_VON to ALT_BIS contains the age. For
        // example, age 34 with a row from 30 to 39 returns that row's ALT_GRP.
        var gruppe = db.Single<ALTGRUPPE>(x => x.ALT_VON <= ad.ALT && ad.ALT <= x.ALT_BIS);
        if (gruppe != null) {
          if (gruppe.ALT_GRP.HasValue)
            return (short)gruppe.ALT_GRP;
        }
      }
      // Returns 0 when there is no age, no connection, no matching group, or a group without
      // ALT_GRP.
      return 0;
    }

    /// <summary>
    /// Converts top-level m,f,d to LISSY greeting terms (translated to German codes for now...)
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static string Anrede(this string input) {
      // The input is trimmed and lower-cased, so " M " maps like "m". Null or any other code
      // yields an empty string.
      switch (input?.Trim().ToLower()) {
        case "m": return @"Sehr geehrter Herr";
        case "f": return @"Sehr geehrte Frau";
        case "d": return @"Guten Tag";
        default: return string.Empty;
      };
    }

  }
}
