/*
 * Resolves or creates the bank-account records for an account holder, together with the holder's
 * address and newest recurring mandate. Both GetBankAccountInfo overloads look for a matching
 * active, undeleted account. When none is found, they insert a new Bankkonten row and a
 * BankkontenLOG entry, then load the mandate. GetKontenInfos collects a person's own accounts and,
 * optionally, accounts linked through BANKKONTEN2ADR. prepareBankData then turns any account list
 * into BankkontenInfo objects, adding the holder address, the mandate and, when there is no
 * mandate, the open mandate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    public static class BankkontenExtensions
    {
        /// <summary>
        /// Matches the holder by name and first name in either order, ignoring case, and the
        /// account by account number plus BLZ or by BIC plus IBAN. Only the bank fields are passed
        /// through TidyUpBankdata; the names are compared as given. When no account matches, it
        /// reuses a similar address or inserts a new one before creating the account.
        /// </summary>
        public static BankkontenInfo GetBankAccountInfo(this IOrmLiteDbContext db, string ktoinName, string ktoinVorname, string ktoinStrasse, string ktoinPlz, string ktoinOrt, string ktonr, string blz, string iban, string bic, string bank, int nextidCachesize = 5)
        {
            // Den Kontoinhaber zunächst anhand von Namen und Kontodaten sowie IBAN/BIC suchen:
            var entries = db.Connection.SqlList<Bankkonten>(
                @"select bankkonten.* from bankkonten inner join adressen on bankkonten.adressen_id=adressen.adressen_id where 
((lower(adressen.name)=lower(@ktoinName) and lower(adressen.vorname)=lower(@ktoinVorname)) or
(lower(adressen.vorname)=lower(@ktoinName) and lower(adressen.name)=lower(@ktoinVorname))
) 
and 
((bankkonten.kontonummer=@ktonr and bankkonten.blz=@blz) or (bankkonten.bic=@bic and bankkonten.iban=@iban)) 
and bankkonten.aktiv='J' and bankkonten.geloescht='N'",
    new { ktoinName, ktoinVorname, ktonr = ktonr?.TidyUpBankdata(), blz = blz?.TidyUpBankdata(), bic = bic?.TidyUpBankdata(), iban = iban?.TidyUpBankdata() });

            var d = new BankkontenInfo();

            if (!entries.IsNullOrEmpty())
            {
                // Several rows can match; only the first returned row is used.
                d.Konto = entries.First();
                d.Inhaber = db.Connection.SingleById<ADRESSEN>(d.Konto.Adressen_ID);
            }
            else
            {
                // Wenn KEIN Konto gefunden wurde:
                d.Inhaber = db.Connection.FindSimilarAdress(ktoinVorname, ktoinName, ktoinStrasse, ktoinPlz, ktoinOrt);

                // Wenn keine Adresse gefunden wurde, neu anlegen:
                if (d.Inhaber == null)
                {
                    // The new address gets its id from GetNextId with the caller's cache size. It
                    // must be inserted before the account so that Adressen_ID below points at an
                    // existing row.
                    d.Inhaber = new ADRESSEN
                    {
                        Id = db.GetNextId(nextidCachesize),
                        NAME = ktoinName,
                        VORNAME = ktoinVorname,
                        STRASSE = ktoinStrasse,
                        PLZ = ktoinPlz,
                        ORT = ktoinOrt,
                        BEMERKUNG = "Dieser Adress-Datensatz wurde automatisch angelegt, um einen vom Teilnehmer abweichenden Kontoinhaber abzubilden.",
                        ROWID = Guid.NewGuid(),
                        ModifiedDate = DateTime.Now
                    };
                    db.Connection.Insert(d.Inhaber);
                }
            }

            // Prüfen, ob ein Mandat vorhanden ist für das Bankkonto anlegen (bzw auch zu prüfen):
            // KONTO
            if (d.Konto.IsEmpty())
            {
                // Konto ist leer/nicht gültig
                d.Konto = new Bankkonten
                {
                    Id = db.GetNextId(nextidCachesize),
                    Adressen_ID = d.Inhaber.Id,
                    Kontotyp = "Girokonto",
                    Kontonummer = ktonr.TidyUpBankdata(),
                    BANK = bank,
                    BLZ = blz.TidyUpBankdata(),
                    IBAN = iban.TidyUpBankdata(),
                    BIC = bic.TidyUpBankdata(),
                    GELOESCHT = "N",
                    AKTIV = "J",
                    HAUPT = entries.Count == 0 ? "J" : "N"
                };

                //  INSERT:
                db.Connection.Insert(d.Konto);

                // Every newly created account gets a Kontoanlage log row. It has no mandate, which
                // is recorded as Mandat_ID 0 and the placeholder date 1900-01-01.
                var logeintrag = new BankkontenLOG
                {
                    Id = db.GetNextId(nextidCachesize),
                    Bankkonten_ID = d.Konto.Id,
                    Art = LogArt.Kontoanlage.ToString(),
                    Datum = DateTime.Now,
                    Mandat_ID = 0,
                    Mandat_Datum = new DateTime(1900, 1, 1),
                    Mandat_Buchung = 0
                };
                db.Connection.Insert(logeintrag);
            }

            // Ordered by Ablaufdatum descending, so Single yields the recurring mandate that
            // expires last. It yields null when the account has none.
            var mandate = db.Connection.From<MANDATE>()
                .Where(x => x.Bankkonten_ID == d.Konto.Id && x.Typ == "wiederkehrend")
                .OrderByDescending(x => x.Ablaufdatum);
            d.Mandat = db.Connection.Single(mandate);

            return d;
        }

        /// <summary>
        /// Works on a known address instead of searching by name. It loads all active, undeleted
        /// accounts of that address and picks one in memory. SortIndex is set to one past the
        /// number of accounts found, for example 3 when two exist. A newly created account is
        /// marked HAUPT "J" only when the address had no active account at all.
        /// </summary>
        public static BankkontenInfo GetBankAccountInfo(this IOrmLiteDbContext db, ADRESSEN adr, string ktonr, string blz, string iban, string bic, string bank, int nextidCachesize = 5)
        {
            // Guard clause: a null address is rejected before any query runs.
            adr.ThrowIfNull(nameof(adr));

            var entries = db.Connection.SqlList<Bankkonten>("select BANKKONTEN.* from BANKKONTEN inner join ADRESSEN on BANKKONTEN.ADRESSEN_ID=ADRESSEN.ADRESSEN_ID where ADRESSEN.ADRESSEN_ID=@adressenId and BANKKONTEN.AKTIV='J' and BANKKONTEN.GELOESCHT='N'", new { adressenId = adr.Id });

            var d = new BankkontenInfo()
            {
                Inhaber = adr
            };

            // Because && binds tighter than ||, an account matches on IBAN alone or on account
            // number together with BLZ. Both comparisons trim and ignore case, and they use
            // SafeTrim, not TidyUpBankdata.
            d.Konto = entries?.FirstOrDefault(x => x.IBAN.SafeTrim().EqualsIgnoreCase(iban.SafeTrim()) || x.Kontonummer.SafeTrim().EqualsIgnoreCase(ktonr.SafeTrim()) && x.BLZ.SafeTrim().EqualsIgnoreCase(blz.SafeTrim()));
            d.SortIndex = (entries?.Count ?? 0) + 1;

            // Prüfen, ob ein Mandat vorhanden ist für das Bankkonto anlegen (bzw auch zu prüfen):
            // KONTO
            if (d.Konto.IsEmpty())
            {
                // Konto ist leer/nicht gültig
                d.Konto = new Bankkonten
                {
                    Id = db.GetNextId(nextidCachesize),
                    Adressen_ID = d.Inhaber.Id,
                    Kontotyp = "Girokonto",
                    Kontonummer = ktonr.TidyUpBankdata(),
                    BANK = bank,
                    BLZ = blz.TidyUpBankdata(),
                    IBAN = iban.TidyUpBankdata(),
                    BIC = bic.TidyUpBankdata(),
                    GELOESCHT = "N",
                    AKTIV = "J",
                    HAUPT = entries.Count == 0 ? "J" : "N"
                };

                //  INSERT:
                db.Connection.Insert(d.Konto);

                var logeintrag = new BankkontenLOG
                {
                    Id = db.GetNextId(nextidCachesize),
                    Bankkonten_ID = d.Konto.Id,
                    Art = LogArt.Kontoanlage.ToString(),
                    Datum = DateTime.Now,
                    Mandat_ID = 0,
                    Mandat_Datum = new DateTime(1900, 1, 1),
                    Mandat_Buchung = 0
                };
                db.Connection.Insert(logeintrag);
            }

            var mandate = db.Connection.From<MANDATE>()
                .Where(x => x.Bankkonten_ID == d.Konto.Id && x.Typ == "wiederkehrend")
                .OrderByDescending(x => x.Ablaufdatum);

            d.Mandat = db.Connection.Single(mandate);

            return d;
        }


        /// <summary>
        /// Takes the account flagged HAUPT among the person's own and linked accounts, otherwise
        /// the first one. It returns null when the person has no active account.
        /// </summary>
        public static BankkontenInfo GetMainOrFirstBankAccount(this IOrmLiteDbContext db, ADRESSEN adr)
        {
            var entries = GetKontenInfos(db.Connection, adr);
            if (entries.IsNullOrEmpty())
                return null;

            return entries.FirstOrDefault(x => StringHelper.ToBoolean(x.Konto.HAUPT))
                   ??
                   entries.FirstOrDefault();
        }

        /// <summary>Gibt die Bankkonten der Person zurück, inklusive jeweils zugewiesene Mandate (Bankverbindungen DI- bzw. DOZ-Records zurück)</summary>
        public static List<BankkontenInfo> GetKontenInfos(this IDbConnection db, ADRESSEN adresse, bool includeLinkedBanks = true)
        {
            int adrId = adresse.Id;
            return GetKontenInfos(db, adrId, includeLinkedBanks);
        }

        /// <summary>
        /// An account counts as undeleted when GELOESCHT is null or "N", and it must have AKTIV
        /// "J". With includeLinkedBanks, accounts joined through BANKKONTEN2ADR for this person are
        /// appended after the owned ones. Their Linked flag is not set here.
        /// </summary>
        public static List<BankkontenInfo> GetKontenInfos(this IDbConnection db, int adrId, bool includeLinkedBanks = true)
        {
            var expr = db.From<Bankkonten>()
                .Where(bank => bank.Adressen_ID == adrId && (bank.GELOESCHT == null || bank.GELOESCHT == "N") && bank.AKTIV == "J");

            var banks = db.Select(expr);

            if (includeLinkedBanks)
            {
                // Die mit der Person verknüpften Bankkonten auch holen und ggf. die zugeordnete Adresse dazu:
                var expr2 = db.From<Bankkonten>()
                    .Join<BANKKONTEN2ADR>((b, b2a) => (b.Id == b2a.BANKKONTEN_ID && b2a.ADRESSEN_ID == adrId && (b.GELOESCHT == null || b.GELOESCHT == "N") && b.AKTIV == "J"));

                banks.AddRange(db.Select(expr2));
            }


            return prepareBankData(db, banks);
        }

        /// <summary>
        /// Returns null both when the id does not exist and when preparation yields nothing.
        /// </summary>
        public static BankkontenInfo GetKontenInfo(this IDbConnection db, string kontoId)
        {
            var entry = db.SingleById<Bankkonten>(kontoId);
            if (entry == null)
                return null;

            var info = prepareBankData(db, new[] {entry});
            if (info.IsNullOrEmpty())
                return null;

            return info[0];
        }

        /// <summary>
        /// Loads all holder addresses in one query keyed by Id. Mandates are then queried once per
        /// account, so the cost grows with the number of accounts. An empty or null input returns
        /// an empty list without touching the database.
        /// </summary>
        private static List<BankkontenInfo> prepareBankData(IDbConnection db, IEnumerable<Bankkonten> banks)
        {
            // Relevante Adr-IDs zur Abfrage sammeln
            var relevantIds = banks.Safe().Select(x => x.Adressen_ID.GetValueOrDefault(0)).ToArray();
            if (relevantIds.IsEmpty())
            {
                return new List<BankkontenInfo>();
            }

            // An account with a null Adressen_ID is looked up as id 0. It later gets no Inhaber
            // because of the HasValue check.
            var adressen = db.SelectByIds<ADRESSEN>(relevantIds).ToSafeDictionary(x => x.Id);


            var result = new List<BankkontenInfo>();
            foreach (var bank in banks)
            {
                var entry = new BankkontenInfo {Konto = bank};

                if (bank.Adressen_ID.HasValue )
                {
                    // Inhaber:
                    if (adressen.ContainsKey(bank.Adressen_ID.Value))
                    {
                        entry.Inhaber = adressen[bank.Adressen_ID.Value];
                    }
                }

                // Mandat
                var mandate = db.From<MANDATE>()
                    .Where(x => x.Bankkonten_ID == bank.Id && x.Typ == "wiederkehrend")
                    .OrderByDescending(x => x.Ablaufdatum);

                entry.Mandat = db.Single(mandate);

                // The open mandate is only looked up when no recurring mandate exists, so at most
                // one of Mandat and MandatOffen is filled.
                if (entry.Mandat == null)
                {
                    // Mandatsoffen?
                    entry.MandatOffen = db.Single<MANDATE_OFFEN>(x => x.BANKKONTEN_ID == bank.Id);
                }

                result.Add(entry);
            }

            return result;
        }



        /// <summary>
        /// An account is treated as empty when it is null or when IBAN, BIC, BLZ and account number
        /// are all null or empty. For example, an account with only an IBAN is not empty.
        /// </summary>
        public static bool IsEmpty(this Bankkonten konto)
        {
            if (konto == null)
                return true;

            if (string.IsNullOrEmpty(konto.IBAN) && string.IsNullOrEmpty(konto.BIC) && string.IsNullOrEmpty(konto.BLZ) && string.IsNullOrEmpty(konto.Kontonummer))
            {
                return true;
            }

            return false;
        }

    }

    /// <summary>
    /// Result holder combining an account with its owner address, recurring mandate and open
    /// mandate. Any of these can be null, depending on which lookups found data.
    /// </summary>
    public class BankkontenInfo
    {
        public ADRESSEN Inhaber { get; set; }
        public Bankkonten Konto { get; set; }
        public MANDATE Mandat { get; set; }
        public MANDATE_OFFEN MandatOffen { get; set; }
        public bool Linked { get; set; }
        public int? SortIndex { get; set; }

        /// <summary>
        /// Yields 0 when no account is attached.
        /// </summary>
        public int KontoId => Konto?.Id ?? 0;
    }
}
