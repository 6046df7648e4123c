/*
 * Manages lecturer assignments to courses in DOZENT2KURS. AssignLecturer inserts an assignment and
 * then updates it after optional fee creation and receipt-number generation. RemoveLecturer marks
 * an assignment as lifted and books a reversal for every linked fee. It passes the main flag to
 * another assigned lecturer when needed and writes a user log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    public static class Dozent2kursExtensions
    {
        /// <summary>Gibt die Ids der aktuell (vom Zuordnungstyp "Zugeordnet") zugeordneten Personen für einen Kurs zurück</summary>
        public static List<string> GetAssignedLecturerIds(this IOrmLiteDbContext db, int kursId)
        {
            // The join on DOZENT_ID returns address ids, not lecturer ids, for rows with status
            // "Zugeordnet" on the given course.
            var expr = db.Connection.From<ADRESSEN>()
                .Join<DOZENT2KURS>((ad, d2k) => ad.DOZENT_ID == d2k.DOZENT_ID && d2k.STATUS == "Zugeordnet" && d2k.KURS_ID == kursId)
                .Select(x => x.Id);

            // Anfrage ausführen:
            var persons = db.Connection.Select<ADRESSEN>(expr);

            return persons.Select(x => x.Id.ToString()).ToList();
        }

        /// <summary>Person an einen Kurs zuordnen bzw neue Zuordnung erstellen</summary>
        /// <param name="doz">Person (Table ADRESSEN)</param>
        /// <param name="kontoId">ggf. Bankkonto (aus BANKKONTEN)</param>
        /// <param name="vertrag">Vertrag (z.B. "Dozent")</param>
        /// <param name="vertrag_id">ggf. Vertrags-ID</param>
        /// <param name="feesManager">Manager-Klasse für die automatische Kostenanlage der Zuordnung (additionally called fees)</param>
        public static DOZENT2KURS AssignLecturer(this IOrmLiteDbContext db, DOZENTEN_DATA doz, int kursId, string zahlform = "Überweisung", string kreditor = "Dozent", int kontoId = 0, string vertrag = "Dozent", int vertrag_id = 0, bool haupt = false, string info = null, LecturerFeesManager feesManager = null)
        {
            // Throws when doz is null and InvalidOperationException when the lecturer already has
            // an assigned row for this course.
            doz.ThrowIfNull();

            // Prüfe, ob bereits vorhanden
            var count = db.Connection.Count<DOZENT2KURS>(x => x.KURS_ID == kursId && x.DOZENT_ID == doz.Id && x.STATUS == "Zugeordnet");
            if (count > 0)
                throw new InvalidOperationException("Lecturer already assigned to course!");

            // Clears HAUPT on every row of the course, whatever its status, so that the new row is
            // the only main assignment.
            if (haupt)
            {
                // Vorher die Haupt-Zuordnung auf != Haupt setzen
                db.Connection.ExecuteSql("update DOZENT2KURS set HAUPT=@haupt where KURS_ID=@kursId", new { haupt = "N", kursId });
            }

            var d2k = new DOZENT2KURS
            {
                Id = db.GetNextId(1),
                KURS_ID = kursId,
                DOZENT_ID = doz.Id,
                FIRMA_ID = 0,
                DATUM = DateTime.Now,
                INFO = info,
                STATUS = "Zugeordnet",
                KREDITOR = kreditor,
                ZAHLFORM = zahlform,
                SPERRE = "N",
                FELD19 = "N",
                FELD20 = "N",
                BANK_ALT = "N",
                RECH_ALT = "N",
                ROWID = Guid.NewGuid(),
                KONTO_ID = kontoId,
                VERTRAG = vertrag,
                VERTRAG_ID = vertrag_id,
                HAUPT = haupt ? "J" : "N",
            };


            // The row is inserted first because fee creation and the receipt number both need
            // d2k.Id. The final Update then stores SOLL, IST, REST and KASSENZEICHEN.
            db.Connection.Insert(d2k);

            // Kosten 
            // Default:
            if (feesManager != null)
            {
                var fees = feesManager.CreateLecturerFees(db, d2k);

                foreach (var fee in fees.Safe())
                {
                    db.Connection.Insert(fee);
                }

                // SOLL is the sum of KBAS times PREIS over the created fees. With nothing paid
                // yet, REST equals SOLL.
                d2k.SOLL = fees.Sum(x => x.KBAS * x.PREIS);
                d2k.IST = 0;
                d2k.REST = d2k.SOLL - d2k.IST;
            }

            d2k.KASSENZEICHEN = db.GenerateNumber("KSZCH_KOSTEN", d2k.Id.ToString());

            db.Connection.Update(d2k);

            return d2k;
        }

        /// <summary>
        /// Throws NotFoundException when the lecturer has no assigned row for the course.
        /// </summary>
        public static DOZENT2KURS RemoveLecturer(this IOrmLiteDbContext db, DOZENTEN_DATA doz, int kursId)
        {
            // Standardwerte...  // 1 = Regelfall = 100% Auszahlung, -1 = "Rückzahlung" der Kosten, also soll von Honorarempfänger hinten drauf zahlen = von der CYVIVAN zurückfordern
            decimal kbas = 1;
            decimal preisSign = -1;

            doz.ThrowIfNull();

            // Prüfe, ob bereits vorhanden
            var d2ks = db.Connection.Select<DOZENT2KURS>(x => x.KURS_ID == kursId && x.STATUS == "Zugeordnet");
            var d2k = d2ks.FirstOrDefault(x => x.DOZENT_ID == doz.Id);

            if (d2k == null)
            {
                throw new NotFoundException("Lecturer assignment could not be found.");
            }

            // All fees of the assignment are loaded regardless of their status.
            var feesOpen = db.Connection.Select<KOSTEN2ANMELD>(x => x.DOZENT2KURS_ID == d2k.Id);
            decimal? sumFeesOpen = feesOpen.Sum(x => x.PREIS * x.KBAS);


            // Alle Kosten stornieren
            foreach (var fee in feesOpen)
            {
                // Alt-Record deaktivieren
                fee.SDATUM = DateTime.Now;
                fee.ROWID = Guid.NewGuid();
                db.Connection.Update(fee);

                // Storno-Record neu anlegen
                fee.Id = db.GetNextId(feesOpen.Count);
                fee.PREIS = preisSign * fee.PREIS * fee.KBAS;
                fee.KBAS = kbas;
                fee.STATUS = "Zugeordnet";
                fee.ZAHLFORM = "Storno";
                fee.ROWID = Guid.NewGuid();

                db.Connection.Insert(fee);
            }

            // Because the fee objects now hold the reversal values, this sum is the negative of
            // sumFeesOpen. For example, it is -100 against 100.
            var sumFeesRevokedCancelled = feesOpen.Sum(x => x.PREIS * x.KBAS);

            // Bezogene Feldwerte anpassen

            var wasHaupt = StringHelper.ToBoolean(d2k.HAUPT);

            d2k.DATUM = DateTime.Today;
            d2k.STATUS = "Zuordnung aufgehoben";
            d2k.HAUPT = "N";

            // REST = SOLL - IST
            d2k.SOLL = (sumFeesOpen ?? 0) + (sumFeesRevokedCancelled ?? 0);
            d2k.IST = d2k.IST + sumFeesRevokedCancelled;
            d2k.REST = (d2k.SOLL ?? 0) - (d2k.IST ?? 0);

            db.Connection.Update(d2k);

            // Primären Nutzer / Honorarempfänger anpassen
            if (wasHaupt)
            {
                // d2ks was loaded before the update and still holds only assigned rows. Excluding
                // the removed lecturer leaves the first remaining one, which becomes the new main
                // assignment.
                var firstOtherActiveLecturer = d2ks.FirstOrDefault(x => d2k.DOZENT_ID != x.DOZENT_ID);

                if (firstOtherActiveLecturer != null)
                {
                    firstOtherActiveLecturer.HAUPT = "J";
                    firstOtherActiveLecturer.ROWID = Guid.NewGuid();
                    db.Connection.Update(firstOtherActiveLecturer);
                }
            }


            // Loguser anlegen
            db.AddLogUserByName(LogUserAction.Update, d2k.Id, "item", "cyvivan.Connect");

            return d2k;
        }
    }
}
