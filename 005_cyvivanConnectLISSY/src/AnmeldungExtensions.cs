/*
 * Extension methods on IOrmLiteDbContext that read, create, rebook, cancel and re-total course
 * registrations (ANMELDUNG rows), using OrmLite queries and raw SQL. Anmelden is the central path.
 * It fills in missing course, participant and existing rows on its parameter object and checks the
 * target status. For each requested seat it reuses an existing row by position or creates one,
 * then writes status, fees, KASSENZEICHEN, fee groups, variation and counters inside one local
 * transaction per seat. Abmelden reverses a registration by adding storno copies of unsettled fee
 * lines, and ComputeTotals/UpdateTotals rebuild SOLL, IST and REST from fee and booking rows.
 */
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public static partial class AnmeldungExtensions
    {
        /// <summary>
        /// Holds the three nullable totals of a registration; ComputeTotals fills Rest as Soll
        /// minus Ist, treating a missing side as 0.
        /// </summary>
        public class AnmeldungSaldo
        {
            public decimal? Soll { get; set; }
            public decimal? Ist { get; set; }
            public decimal? Rest { get; set; }

            /// <summary>
            /// Copies the totals onto the in-memory object only; persisting them needs an Update of
            /// the row or UpdateTotals.
            /// </summary>
            public void SetOn(ANMELDUNG anm)
            {
                anm.SOLL = this.Soll;
                anm.IST = this.Ist;
                anm.REST = this.Rest;
            }
        }

        /// <summary>
        /// Shared by all methods of the class; Anmelden uses it for per-seat debug traces.
        /// </summary>
        static ILog s_log = LogManager.GetLogger(typeof(AnmeldungExtensions));

        /// <summary>
        /// Only rows whose STATUS is exactly "Angemeldet" are counted, so waiting-list,
        /// interest-list and cancelled rows are left out; OrmLite's Count returns a long, narrowed
        /// to int here.
        /// </summary>
        public static int ZaehleAnmeldungen(this IOrmLiteDbContext db, int kursId)
        {
            var query = db.Connection.From<ANMELDUNG>().Where(a => a.KURS_ID == kursId && a.STATUS == "Angemeldet");
            return (int)db.Connection.Count(query);
        }

        /// <summary>
        /// With includeAll false this applies the same "Angemeldet" filter as ZaehleAnmeldungen;
        /// with true every row of the course comes back, whatever its status.
        /// </summary>
        public static List<ANMELDUNG> LadeAnmeldungen(this IOrmLiteDbContext db, int kursId, bool includeAll = false)
        {
            var query = db.Connection.From<ANMELDUNG>().Where(anm => anm.KURS_ID == kursId);
            if (!includeAll)
            {
                query.And(anm => anm.STATUS == "Angemeldet");
            }
            return db.Connection.Select(query);
        }

        /// <summary>
        /// The course filter sits in the ON clause of an inner join, so registrations of the course
        /// without a matching ADRESSEN row drop out; the result is mapped column-wise onto
        /// AnmeldungPlusAdressenIdReadonly.
        /// </summary>
        public static List<AnmeldungPlusAdressenIdReadonly> LoadExistingRegistrations(this IOrmLiteDbContext db, int kursId, Action<SqlExpression<ANMELDUNG>> configureSql = null)
        {
            var query = db.Connection.From<ANMELDUNG>().Join<ADRESSEN>((anm, ad) => anm.TEILN_ID == ad.TEILN_ID && anm.KURS_ID == kursId);
            // Lets the caller add conditions or ordering to the same expression before it runs; a
            // null callback leaves the query unchanged.
            configureSql?.Invoke(query);
            return db.Connection.Select<AnmeldungPlusAdressenIdReadonly>(query);
        }

        /// <summary>
        /// Books Menge seats for one participant in one course and returns the parameter object's
        /// Anmeldungen list, which then holds the reused, skipped and newly created rows. The
        /// method writes back into anmeldenParams (Kurs, Teilnehmer, Anmeldungen), so a second call
        /// with the same object reuses those loaded values instead of reading them again.
        /// </summary>
        public static IList<ANMELDUNG> Anmelden(this IOrmLiteDbContext db, AnmeldenParams anmeldenParams)
        {
            // An existing row already counts as done when its status equals the target or is
            // "Angemeldet", so this path never moves an "Angemeldet" row down to a list status.
            bool HasTargetStatus(ANMELDUNG dk, AnmeldenParams anmParms) => dk.STATUS == anmParms.ZielStatus || dk.STATUS == "Angemeldet";

            if (anmeldenParams == null) throw new ArgumentNullException(nameof(anmeldenParams));

            // Course and participant may be passed in preloaded; otherwise they are read by id,
            // and a missing row throws before anything is written.
            if (anmeldenParams.Kurs == null)
            {
                anmeldenParams.Kurs = db.Connection.SingleById<KURS>(anmeldenParams.KursId);
                if (anmeldenParams.Kurs == null) throw new InvalidOperationException($"Kurs mit KURS_ID={anmeldenParams.KursId} wurde nicht gefunden!");
            }

            if (anmeldenParams.Teilnehmer == null)
            {
                anmeldenParams.Teilnehmer = db.Connection.SingleById<TEILNEHMER_DATA>(anmeldenParams.TeilnId);
                if (anmeldenParams.Teilnehmer == null) throw new InvalidOperationException($"Teilnehmer mit TEILN_ID={anmeldenParams.TeilnId} wurde nicht gefunden!");
            }

            // A positive FirmaId that differs from the participant's stored firm is written to the
            // participant at once, outside the per-seat transactions, so it stays even if a later
            // step throws.
            if (anmeldenParams.FirmaId > 0 && anmeldenParams.Teilnehmer.FIRMA_ID != anmeldenParams.FirmaId)
            {
                anmeldenParams.Teilnehmer.FIRMA_ID = anmeldenParams.FirmaId;
                db.Connection.UpdateOnly(anmeldenParams.Teilnehmer, x => new { x.FIRMA_ID }, x => x.Id == anmeldenParams.Teilnehmer.Id);
            }

            // Angemeldet, Warteliste and Interessentenliste are always accepted; Ausgestellt only
            // when KURSTYP equals "Gutschein" ignoring case; Abgemeldet only for coop
            // registrations. Any other value, null included, throws.
            switch (anmeldenParams.ZielStatus)
            {
                case "Ausgestellt":
                    if ("Gutschein".EqualsIgnoreCase(anmeldenParams.Kurs.KURSTYP))
                    {
                        break;
                    }

                    throw new InvalidOperationException("Zielstatus Ausgestellt kann nur in Gutschein-Kurs verwendet werden!");

                case "Abgemeldet":
                    if (anmeldenParams.CoopRegistration)
                    {
                        break;
                    }

                    throw new InvalidOperationException("Zielstatus muss Angemeldet, Warteliste oder Interessenteliste sein!");

                case "Angemeldet":
                case "Warteliste":
                case "Interessentenliste":
                    break;

                default:
                    throw new InvalidOperationException("Zielstatus muss Angemeldet, Warteliste oder Interessenteliste sein!");
            }

            // Existing rows of this course and participant are loaded once and matched to seats by
            // index, so seat idx reuses Anmeldungen[idx] in the order the database returned them.
            if (anmeldenParams.Anmeldungen == null)
            {
                anmeldenParams.Anmeldungen = db.Connection.Select<ANMELDUNG>(x => x.KURS_ID == anmeldenParams.Kurs.Id && x.TEILN_ID == anmeldenParams.Teilnehmer.Id);
                s_log.Debug($"Anzahl bereits vorhandener Anmeldedatensätze für Kurs <{anmeldenParams.Kurs}> und Teilnehmer <{anmeldenParams.Teilnehmer}>: {anmeldenParams.Anmeldungen.Count}");
            }

            // Example: Menge 3, existing rows [Angemeldet, Warteliste], target Angemeldet: seat 1
            // is skipped, seat 2 reuses the Warteliste row, and seat 3 creates a new row. With
            // Menge 0 or less the loop does not run and the list comes back unchanged.
            for (int idx = 0; idx < anmeldenParams.Menge; idx++)
            {
                bool isNew = false;
                ANMELDUNG anm = null;

                if (idx < anmeldenParams.Anmeldungen.Count)
                {
                    anm = anmeldenParams.Anmeldungen[idx];
                    // es muss ein neuer Datensatz angelegt werden wenn:
                    // 1) die Anmeldung schon im Zielstatus existiert
                    if (HasTargetStatus(anm, anmeldenParams))
                    {
                        s_log.Debug($"Anmeldung {idx + 1}/{anmeldenParams.Menge}: Es liegt schon eine Anmeldung mit gleichem oder höherem Zielstatus vor (Zielstatus={anmeldenParams.ZielStatus}; bestehender Status={anm.STATUS})!");
                        continue;
                    }
                }

                // Stays empty for new rows; for reused rows it keeps the stored status so a change
                // can be written to the history afterwards.
                string anmStatusInDb = string.Empty;

                // neue Kassenzeichen werden erst später generiert
                if (anm == null)
                {
                    isNew = true;
                    var newId = db.GetNextId(1);
                    anm = new ANMELDUNG
                    {
                        Id = newId,
                        KURS_ID = anmeldenParams.Kurs.Id,
                        TEILN_ID = anmeldenParams.Teilnehmer.Id,
                        INFO = (anmeldenParams.Info?.Replace("%", "Proz.")).Truncate(80, true),
                        SPERRE = "N",
                        FELD19 = "N",
                        FELD20 = "N",
                    };
                    // With several seats each row is marked with its position, e.g. note "Web",
                    // seat idx 1 of 3 gives "Web, 2/3"; a null note gives ", 2/3".
                    if (anmeldenParams.Menge > 1)
                    {
                        anm.INFO = $"{(anm.INFO ?? string.Empty)}, {idx + 1}/{anmeldenParams.Menge}".Truncate(80, true);
                    }
                }
                else
                {
                    // Remembers the stored status before it is overwritten, for the history entry
                    // written further down.
                    anmStatusInDb = anm.STATUS;

                    // Notiz aus Web-Buchung an LISSY-Buchung anfügen
                    if (string.IsNullOrEmpty(anm.INFO))
                    {
                        // An empty stored note is replaced by the web note, with the same "%"
                        // replacement and 80-character cut as for new rows.
                        anm.INFO = (anmeldenParams.Info?.Replace("%", "Proz.")).Truncate(80, true);
                    }
                    else
                    {
                        // A non-empty stored note keeps its text, followed by a space and the web
                        // note, and the whole is cut to 80 characters.
                        anm.INFO = (anm.INFO + " " + anmeldenParams.Info?.Replace("%", "Proz.")).Truncate(80, true);
                    }
                }

                // In allen Fällen zu aktualisieren...
                anm.ZAHLFORM = anmeldenParams.Zahlform.Zahlform;
                // Zahlform must be set, since its members are read directly. These payer fields
                // overwrite stored values on reused rows too, so an existing row takes on the new
                // payer data.
                anm.NEUFORM = anmeldenParams.Zahlform.Neuform;
                anm.FIRMA_ID = anmeldenParams.FirmaId;
                anm.KONTO_ID = anmeldenParams.KontoId;
                anm.DEBITOR = anmeldenParams.Debitor;
                anm.RECHNUNG = anmeldenParams.Rechnung;
                anm.RECHNUNG_ID = anmeldenParams.RechnungId;
                anm.BANK_ALT = "N";
                anm.RECH_ALT = "N";
                // QUELLE is cut to 50 characters, and every processed row, reused ones included,
                // gets a fresh ROWID.
                anm.QUELLE = anmeldenParams.Quelle.Truncate(50, false);
                anm.ROWID = Guid.NewGuid();

                // im ersten Zyklus der Schleife prüfen ob Springerrabatt gewählt wurde
                bool checkReduction = idx == 0 && anmeldenParams.DiscountDetails != null;

                // Each seat commits in its own local transaction, so seats already written stay
                // committed if a later seat fails. Only the first loop pass (idx 0) passes the
                // discount on, so with Menge 3 only one row gets it, and none does if seat 1 was
                // skipped.
                using (var tx = db.BeginTransaction(DbTransactionScope.Local))
                {
                    // Occupancy comes from the course object as loaded at the start of the call;
                    // in reservation mode the interest-list count is added, so reserved interest
                    // places also fill the course.
                    var anz = anmeldenParams.Kurs.TN_IST.GetValueOrDefault();
                    if (anmeldenParams.Platzreservierungsmodus)
                    {
                        anz += anmeldenParams.Kurs.TN_INTERESSENT.GetValueOrDefault();
                    }

                    // Coop registrations skip the capacity check and the fee calculation: the
                    // target status is set directly, the totals are zero, no fee rows are created,
                    // and fee groups are not saved further down.
                    if (anmeldenParams.CoopRegistration)
                    {
                        anm.STATUS = anmeldenParams.ZielStatus;
                        anm.ANMELDEART = anmeldenParams.Anmeldeart;
                        anm.DATUM = DateTime.Now;
                        anm.ABDATUM = null;
                        anm.ABMELDEGRUND = null;
                        anm.WEB_TAN = anmeldenParams.OrderId.ToInt();
                        anm.SOLL = 0;
                        anm.IST = 0;
                        anm.REST = anm.SOLL;

                        if (isNew)
                        {
                            // The row is inserted before KASSENZEICHEN is generated because the
                            // number is derived from the row id; the number is then written with a
                            // separate column update, and a blank result is not stored.
                            db.Connection.Insert(anm, selectIdentity: false);
                            anm.KASSENZEICHEN = db.GenerateNumber("KSZCH_ERTRAG", anm.Id.ToString(), anmeldenParams.TranslateSql);
                            if (!string.IsNullOrWhiteSpace(anm.KASSENZEICHEN))
                            {
                                db.SaveKassenzeichen(anm.Id, anm.KASSENZEICHEN);
                            }
                        }
                        else
                        {
                            // KASSENZEICHEN erzeugen wenn noch nicht vorhanden
                            if (string.IsNullOrWhiteSpace(anm.KASSENZEICHEN))
                            {
                                anm.KASSENZEICHEN = db.GenerateNumber("KSZCH_ERTRAG", anm.Id.ToString(), anmeldenParams.TranslateSql);
                            }
                            // For reused rows a newly generated KASSENZEICHEN is saved by this
                            // full-row Update instead of SaveKassenzeichen.
                            db.Connection.Update(anm);

                            // Notiz eintragen wenn der Status geändert wurde
                            if (anm.STATUS != anmStatusInDb)
                            {
                                // A history entry is written only when the stored status really
                                // changed, e.g. Warteliste to Angemeldet.
                                db.AddHistorie(anm.Id, "A", "Status geändert", $"Der Anmelde-Status wurde durch eine Internetanmeldung von {anmStatusInDb} auf {anm.STATUS} geändert.");
                            }
                        }
                    }
                    else
                    {
                        // normale Anmeldung?
                        if (anmeldenParams.ZielStatus.IsIn("Angemeldet", "Ausgestellt")
                            && anz < (anmeldenParams?.OrderDetail?.Course?.MaxAttend ?? anmeldenParams.Kurs.TN_MAX))
                        {
                            // The seat is booked normally when the target is Angemeldet or
                            // Ausgestellt and occupancy is below the maximum, taken from the
                            // order's course MaxAttend or else KURS.TN_MAX. Example: TN_IST 9, max
                            // 10 books the seat; at 10 it goes to the waiting list. If no maximum
                            // is known, the lifted comparison is false and the seat is waitlisted.
                            anm.STATUS = anmeldenParams.ZielStatus;
                            anm.ANMELDEART = anmeldenParams.Anmeldeart;
                            anm.DATUM = DateTime.Now;
                            anm.ABDATUM = null;
                            anm.ABMELDEGRUND = null;
                            anm.WEB_TAN = anmeldenParams.OrderId.ToInt();

                            s_log.DebugFormat("Anmeldung {1}/{2}: Genügend Plätze in Kurs {0} vorhanden => Normale Anmeldung", anmeldenParams.Kurs, idx + 1, anmeldenParams.Menge);

                            // Fees are calculated before the row is stored; SOLL is the sum of
                            // PREIS × EBAS over the returned lines, e.g. 100 × 1 and −20 × 1 give
                            // 80. IST is reset to 0 even on reused rows.
                            var e2aList = BerechneGebuehren(db, anm, anmeldenParams.Kurs, anmeldenParams.Attendant, checkReduction ? anmeldenParams.DiscountDetails : null, anmeldenParams.IsMainModule, anmeldenParams.MainModuleId, anmeldenParams.SubModuleCount, anmeldenParams.Type, anmeldenParams.ExtraFees);
                            anm.SOLL = e2aList.Sum(x => x.PREIS * x.EBAS);
                            anm.IST = 0;
                            anm.REST = anm.SOLL;

                            // For a relative, unexpired discount with no fee template id (null or
                            // 0), its justification is recorded as ERMGRUPPE on the registration
                            // itself.
                            if (checkReduction && anmeldenParams.DiscountDetails.Type == DiscountType.relative && !anmeldenParams.DiscountDetails.IsDiscountExpired(DateTime.Now))
                            {
                                var feeGroup = anmeldenParams.DiscountDetails.FeeTemplateId ?? 0;
                                if (feeGroup == 0)
                                {
                                    anm.ERMGRUPPE = anmeldenParams.DiscountDetails.Justification;
                                }
                            }

                            // The same insert-then-number and update-then-history sequence as in
                            // the coop branch, here with the calculated totals.
                            if (isNew)
                            {
                                db.Connection.Insert(anm, selectIdentity: false);
                                anm.KASSENZEICHEN = db.GenerateNumber("KSZCH_ERTRAG", anm.Id.ToString(), anmeldenParams.TranslateSql);
                                if (!string.IsNullOrWhiteSpace(anm.KASSENZEICHEN))
                                {
                                    db.SaveKassenzeichen(anm.Id, anm.KASSENZEICHEN);
                                }
                            }
                            else
                            {
                                // KASSENZEICHEN erzeugen wenn noch nicht vorhanden
                                if (string.IsNullOrWhiteSpace(anm.KASSENZEICHEN))
                                {
                                    anm.KASSENZEICHEN = db.GenerateNumber("KSZCH_ERTRAG", anm.Id.ToString(), anmeldenParams.TranslateSql);
                                }
                                db.Connection.Update(anm);

                                // Notiz eintragen wenn der Status geändert wurde
                                if (anm.STATUS != anmStatusInDb)
                                {
                                    db.AddHistorie(anm.Id, "A", "Status geändert", $"Der Anmelde-Status wurde durch eine Internetanmeldung von {anmStatusInDb} auf {anm.STATUS} geändert.");
                                }
                            }

                            // Fee lines are inserted only after the registration row exists, each
                            // with the id it already carries.
                            foreach (var e2a in e2aList)
                            {
                                db.Connection.Insert(e2a, selectIdentity: false);
                            }
                        }
                        else
                        {
                            // Requested list statuses, and bookings that do not fit, end up here;
                            // the row keeps totals of 0 if new, or its stored totals if reused.
                            s_log.DebugFormat("Anmeldung {1}/{2}: Nicht genügend Plätze in Kurs {0} vorhanden => Anmeldung auf Warteliste", anmeldenParams.Kurs, idx + 1, anmeldenParams.Menge);

                            anm.DATUM = DateTime.Now;
                            anm.ABDATUM = null;
                            anm.ABMELDEGRUND = null;
                            anm.WEB_TAN = anmeldenParams.OrderId.ToInt();
                            if (anmeldenParams.Menge > 1)
                            {
                                anm.INFO = $"{(anm.INFO ?? string.Empty)}, {idx + 1}/{anmeldenParams.Menge}".Truncate(80, true);
                            }

                            if (isNew)
                            {
                                anm.ZAHLFORM = anmeldenParams.Zahlform.Zahlform;
                                anm.NEUFORM = anmeldenParams.Zahlform.Neuform;
                                anm.SOLL = 0;
                                anm.IST = 0;
                                anm.REST = 0;
                                anm.ANMELDEART = anmeldenParams.Anmeldeart;
                                // Only an explicit Interessentenliste target keeps that status;
                                // every other target here, Angemeldet and Ausgestellt included,
                                // becomes Warteliste.
                                anm.STATUS = anmeldenParams.ZielStatus == "Interessentenliste" ? "Interessentenliste" : "Warteliste";
                                db.Connection.Insert(anm, selectIdentity: false);
                                anm.KASSENZEICHEN = db.GenerateNumber("KSZCH_ERTRAG", anm.Id.ToString(), anmeldenParams.TranslateSql);
                                if (!string.IsNullOrWhiteSpace(anm.KASSENZEICHEN))
                                {
                                    db.SaveKassenzeichen(anm.Id, anm.KASSENZEICHEN);
                                }
                            }
                            else
                            {
                                // Reused rows keep SOLL, IST and REST unchanged and get no history
                                // entry for the status change.
                                anm.ZAHLFORM = anmeldenParams.Zahlform.Zahlform;
                                anm.NEUFORM = anmeldenParams.Zahlform.Neuform;
                                anm.ANMELDEART = anmeldenParams.Anmeldeart;

                                // KASSENZEICHEN erzeugen wenn noch nicht vorhanden
                                if (string.IsNullOrWhiteSpace(anm.KASSENZEICHEN))
                                {
                                    anm.KASSENZEICHEN = db.GenerateNumber("KSZCH_ERTRAG", anm.Id.ToString(), anmeldenParams.TranslateSql);
                                }
                                anm.STATUS = anmeldenParams.ZielStatus == "Interessentenliste" ? "Interessentenliste" : "Warteliste";
                                db.Connection.Update(anm);
                            }
                        }
                    }

                    // save/update course variation and fee groups
                    var variationFeeGroups = (anmeldenParams.Attendant?.OptionalItems).Safe()
                        .Where(opt => opt.Quantity > 0 && !string.IsNullOrWhiteSpace(opt.FeeGroupName))
                        .Select(opt => opt.FeeGroupName)
                        .ToList();
                    // Fee groups are gathered from optional items with quantity above 0 and a
                    // name, plus the alternate group, plus the variation's group found below.
                    if (!string.IsNullOrWhiteSpace(anmeldenParams.Attendant?.AlternateFeeGroup))
                    {
                        variationFeeGroups.Add(anmeldenParams.Attendant.AlternateFeeGroup);
                    }
                    if (anmeldenParams.Attendant?.Variations != null)
                    {
                        // Only the first variation with at least one value is used, and only its
                        // first value; when none qualifies, FirstOrDefault yields a default pair
                        // whose Value is null, which the next check catches.
                        var variation = anmeldenParams.Attendant.Variations.Where(x => x.Value.Length > 0).FirstOrDefault();
                        if (variation.Value != null)
                        {
                            var v2name = variation.Value[0];
                            var v1name = variation.Key;
                            // The two known keys are renamed to LISSY labels and their values are
                            // mapped with MapVariationNameToLISSY; other keys and values are
                            // stored as they are.
                            if (v1name == "attendanceMode")
                            {
                                v1name = "Anwesenheits-Art";
                                v2name = v2name.MapVariationNameToLISSY();
                            }
                            else if (v1name == "parentChildMode")
                            {
                                v1name = "Eltern-Kind";
                                v2name = v2name.MapVariationNameToLISSY();
                            }
                            if (!string.IsNullOrWhiteSpace(v1name))
                            {
                                // Written by raw SQL, so the KURS_VARIANTE fields of the in-memory
                                // anm object are not changed by this step.
                                db.Connection.ExecuteNonQuery("update ANMELDUNG set KURS_VARIANTE_TYP=@vtyp, KURS_VARIANTE_NAME=@vname where ANMELD_ID = @anmId", new { vtyp = v1name, vname = v2name, anmId = anm.Id });
                                if (anmeldenParams.OrderDetail?.Course != null)
                                {
                                    // A variation fee group can only be found when the order
                                    // detail carries course data.
                                    if (anmeldenParams.OrderDetail.Course.TryGetVariation(v1name, v2name, out var varDetails))
                                    {
                                        if (!string.IsNullOrWhiteSpace(varDetails.FeeGroupName))
                                        {
                                            variationFeeGroups.Add(varDetails.FeeGroupName);
                                        }
                                    }
                                }
                            }
                            // Runs whenever a variation value was found, even if the type name
                            // turned out blank and nothing was written.
                            db.Connection.RefreshVariationAttendanceCounters(anmeldenParams.KursId);
                        }
                    }

                    // save history of applied fee groups
                    if (!anmeldenParams.CoopRegistration)
                    {
                        // Brings the link table in line with the collected names; this also runs
                        // for waitlisted seats, where an empty list removes all existing links.
                        db.SaveAppliedFeeGroups(anm, variationFeeGroups);
                    }

                    // refresh attendance counters
                    db.Connection.RefreshAttendanceCounters(anmeldenParams.Kurs);

                    // Anmeldenotiz (inkl. Krankenkasse/Arzt?) in Notiz schreiben
                    if (!string.IsNullOrEmpty(anmeldenParams.Notiz))
                    {
                        // The participant's note is stored with a fixed heading and a CRLF line
                        // break in front.
                        db.SetNotizPlain(anm.Id, "Bemerkung des Teilnehmers:\r\n" + anmeldenParams.Notiz, true);
                    }

                    // The commit comes after counters and notes, so those writes are part of the
                    // seat's transaction.
                    tx.Commit();
                }

                // Reused rows are already in the list; only new rows are added, so the returned
                // list also contains rows skipped at the top of the loop.
                anmeldenParams.Anmeldungen.AddIfNotExists(anm);
            }
            return anmeldenParams.Anmeldungen;
        }

        /// <summary>
        /// Brings the ANMELDUNG2ABWGRUPPE rows of one registration in line with usedFeeGroups by
        /// name. Example: stored {A, B}, used {B, C} inserts C and deletes A.
        /// </summary>
        private static void SaveAppliedFeeGroups(this IOrmLiteDbContext db, ANMELDUNG anm, List<string> usedFeeGroups)
        {
            // Stored names are read first so that only the difference is written.
            var currentFeeGroups = db.Connection.Select<ANMELDUNG2ABWGRUPPE>(a2g => a2g.ANMELD_ID == anm.Id)
                .Select(x => x.ABW_GRUPPE)
                .ToList();

            // Except works as a set operation, so a name listed twice in usedFeeGroups is inserted
            // only once.
            if (usedFeeGroups.Count > 0)
            {
                // Save new
                foreach (var fg in usedFeeGroups.Except(currentFeeGroups))
                {
                    db.Connection.Insert<ANMELDUNG2ABWGRUPPE>(new ANMELDUNG2ABWGRUPPE
                    {
                        ANMELD_ID = anm.Id,
                        ABW_GRUPPE = fg
                    });
                }
                // Delete
                foreach (var name in currentFeeGroups.Except(usedFeeGroups))
                {
                    // Each removed name is deleted on its own, matched on registration id and
                    // group name.
                    db.Connection.Delete<ANMELDUNG2ABWGRUPPE>(x => x.ANMELD_ID == anm.Id && x.ABW_GRUPPE == name);
                }
            }
            else if (currentFeeGroups.Count > 0)
            {
                // delete all
                db.Connection.Delete<ANMELDUNG2ABWGRUPPE>(x => x.ANMELD_ID == anm.Id);
            }
        }

        /// <summary>
        /// Sets the MF type and parent registration id by a direct column update, without loading
        /// or saving the rest of the row.
        /// </summary>
        public static void SaveMfInfo(this IOrmLiteDbContext db, int anmeldId, string mfType, int? mfParentId)
        {
            db.Connection.ExecuteNonQuery("update ANMELDUNG set MF_ANMELD_TYP=@mfType, MF_ANMELD_ID=@mfParentId where ANMELD_ID=@anmeldId", new { mfType, mfParentId, anmeldId });
        }

        /// <summary>
        /// True only when the registration has a KONTO_ID above 0 and that bank account belongs to
        /// an address other than the participant's. The inequality is part of the Bankkonten join,
        /// and a missing account or address row gives false.
        /// </summary>
        public static bool HasAlternativeBankAccountHolder(this IOrmLiteDbContext db, ANMELDUNG anmeldung)
        {
            if (anmeldung.KONTO_ID > 0)
            {
                var query = db.Connection.Select(
                    db.Connection.From<ANMELDUNG>()
                        .Join<ADRESSEN>((anm, adr) => anm.TEILN_ID == adr.TEILN_ID)
                        .Join<Bankkonten>((anm, b) => anm.KONTO_ID == b.Id)
                        .And<Bankkonten, ADRESSEN>((b, adr) => b.Adressen_ID != adr.Id)
                        .Where<ANMELDUNG>(anm => anm.Id == anmeldung.Id));

                return query.Count > 0;
            }

            return false;
        }


        /// <summary>
        /// Writes only the KASSENZEICHEN column, so other unsaved changes on the object are not
        /// stored by this call.
        /// </summary>
        public static void SaveKassenzeichen(this IOrmLiteDbContext db, int anmeldId, string kz)
        {
            db.Connection.ExecuteNonQuery(
                "update ANMELDUNG set KASSENZEICHEN = @kz where ANMELD_ID = @anm_id",
                new { kz = kz, anm_id = anmeldId });
        }

        /// <summary>
        /// Builds one fee line and possibly a discount line for a registration. As an iterator,
        /// nothing runs until the result is enumerated: not the argument check, the reads or the
        /// inserts. With saveToDb the lines are inserted and the registration's SOLL and REST
        /// raised by their amounts.
        /// </summary>
        private static IEnumerable<ERTRAG2ANMELD> CreateAttendeeFee(this IOrmLiteDbContext db, ANMELDUNG anm, KURS kurs, CourseFee fee, DiscountDetails discountDetails, Ertrag2KursDetails e2kInfo, Ertrag2KursDetails discountE2kTemplate, bool saveToDb = true, int? divisor = null)
        {
            if (fee == null && e2kInfo == null)
            {
                throw new ArgumentException("Either 'fee' or 'e2kInfo' must be specified to create new fee. They cannot both be null.");
            }

            // try to find fee data according to Gebuehren_ID = fee.FeeTemplateId
            ERTRAG templateErtrag = null;
            // The ERTRAG template is read only when no course fee row is given and the fee's
            // template id converts to a number above 0.
            if (e2kInfo == null && fee != null && !string.IsNullOrWhiteSpace(fee.FeeTemplateId) && StringHelper.ToInt(fee.FeeTemplateId) > 0)
            {
                templateErtrag = db.Connection.SingleById<ERTRAG>(fee.FeeTemplateId);
            }

            // get fibu infos
            var fibuInfos = Ertrag2AnmeldExtensions.GetAccountingDetails(db, anm.KURS_ID, anm.DEBITOR, anm.TEILN_ID, anm.FIRMA_ID);

            // Most fields take the first non-default value of a chain, course fee row first.
            // Example for DATUM: the row's date, else the fee maturity, else the course FAELLIG_E,
            // else today plus 30 days. The tax percentage becomes a rate, e.g. 19 gives 0.19.
            var result = new ERTRAG2ANMELD
            {
                Id = db.GetNextId(1),
                ANMELD_ID = anm.Id,
                FIRMA_ID = anm.FIRMA_ID,
                KONTO_ID = anm.KONTO_ID,
                ZAHLFORM = anm.ZAHLFORM,
                DEBITOR = anm.DEBITOR,
                RECHNUNG = anm.RECHNUNG,
                RECHNUNG_ID = anm.RECHNUNG_ID,
                ROWID = Guid.NewGuid(),
                STATUS = "Zugeordnet",
                ERTRAG2KURS_ID = e2kInfo?.Id,
                ERTRAG_ID = (e2kInfo?.ERTRAG_ID ?? 0).WithDefault(fee?.FeeTemplateId != null ? StringHelper.ToInt(fee.FeeTemplateId) : 0),
                DATUM = ((DateTime?)e2kInfo?.DATUM).WithDefault(fee?.Maturity).WithDefault(kurs?.FAELLIG_E).WithDefault(DateTime.Today.AddDays(30)),
                AUTO = ((string)e2kInfo?.AUTO).WithDefault("N"),
                INFO = ((string)e2kInfo?.INFO).WithDefault(fee?.Description).Truncate(50, true),
                MWST_CODE = fee?.TaxRateId,
                MWST_SATZ = (decimal?)fee?.TaxPercentage / 100.0m,
                TYP = e2kInfo?.TYP,
                ZAHLUNGSPLAN = e2kInfo?.ZAHLUNGSPLAN,

                SK = ((string)fibuInfos?.SK).WithDefault(fee?.CostAccount).WithDefault(e2kInfo?.SK).WithDefault(templateErtrag?.SK),
                KST = ((string)fibuInfos?.KST).WithDefault(fee?.CostCenter).WithDefault(e2kInfo?.KST).WithDefault(templateErtrag?.KST),
                KT = ((string)fibuInfos?.KT).WithDefault(fee?.CostObject).WithDefault(e2kInfo?.KT).WithDefault(templateErtrag?.KT),
            };

            // Quantity and price come from the course fee row if present, otherwise from the fee,
            // whose Quantity text is converted to a decimal.
            if (e2kInfo != null)
            {
                result.EBAS = e2kInfo.EBAS.GetValueOrDefault();
                result.PREIS = e2kInfo.PREIS.GetValueOrDefault();
            }
            else if (fee != null)
            {
                result.EBAS = StringHelper.ToDecimal(fee.Quantity);
                result.PREIS = fee.RegularFee.GetValueOrDefault();
            }
            else
            {
                result.EBAS = 0;
                result.PREIS = 0;
            }

            // A positive divisor splits the price, e.g. 300 with divisor 3 gives 100; null or 0
            // leaves it unchanged.
            if (divisor != null && divisor.Value > 0)
            {
                result.PREIS = result.PREIS / divisor;
            }

            // compute bank direct debit dates if necessary
            if (result.DATUM.HasValue)
            {
                // SEPA dates are computed only when the line has a due date.
                db.ComputeSepaDates(result);
            }

            // A discount is allowed when there is no fee or the fee has a positive Reduction, and
            // the course fee row, if any, is not marked ERTRAG_IMMER. ApplyDiscount may lower
            // result.PREIS in place or return a separate negative line.
            ERTRAG2ANMELD discountTarget = ApplyDiscount(db, result, (e2kInfo?.ERTRAG_BEZ).WithDefault(fee?.Description).WithDefault(templateErtrag?.ERTRAG_BEZ).WithDefault(string.Empty), discountDetails, (fee == null || fee.Reduction.GetValueOrDefault() > 0) && (e2kInfo == null || !e2kInfo.ERTRAG_IMMER.ToBoolean()), discountE2kTemplate);

            if (saveToDb)
            {
                // The totals are updated only after each insert. Example: SOLL 50, fee 100 × 1,
                // discount −10 gives SOLL 140. REST is SOLL − IST, so a null IST leaves REST null.
                db.Connection.Insert(result, selectIdentity: false);

                // update quota soll/rest
                anm.SOLL = anm.SOLL.GetValueOrDefault() + (result.PREIS * result.EBAS);
                anm.REST = anm.SOLL - anm.IST;

                if (discountTarget != null)
                {
                    db.Connection.Insert(discountTarget, selectIdentity: false);
                    // update quota soll/rest
                    anm.SOLL = anm.SOLL.GetValueOrDefault() + (discountTarget.PREIS * discountTarget.EBAS);
                    anm.REST = anm.SOLL - anm.IST;
                }

                // The full registration row is written once, after the fee and discount lines.
                db.Connection.Update(anm);
            }

            // The main fee line is always yielded, and the discount line after it when one was
            // created.
            yield return result;

            if (discountTarget != null)
            {
                yield return discountTarget;
            }
        }

        /// <summary>
        /// Returns a separate negative discount line or null. An absolute discount, or a relative
        /// one with a template, yields a copy of the fee line with a negative price. A relative one
        /// without a template lowers the fee line's own price and records group and rate on it.
        /// </summary>
        private static ERTRAG2ANMELD ApplyDiscount(IOrmLiteDbContext db, ERTRAG2ANMELD e2a, string feeName, DiscountDetails discountDetails, bool discountAllowed, Ertrag2KursDetails discountE2kTemplate)
        {
            const int kEbas = 1;
            ERTRAG2ANMELD target = null;
            // A rate of 0 or less, a missing discount, or a disallowed discount leaves the fee
            // unchanged and returns null.
            if (discountAllowed && discountDetails != null && discountDetails.Rate > 0)
            {
                // The discount line starts as a clone of the fee line, relabelled through
                // ClearPayment and given a new id.
                if (discountDetails.Type == DiscountType.absolute || (discountDetails.Type == DiscountType.relative && discountE2kTemplate != null))
                {
                    target = (ERTRAG2ANMELD)e2a.Clone();
                    target.ClearPayment("Ermäßigung für " + feeName);

                    target.Id = db.GetNextId(1);

                    if (discountDetails.Type == DiscountType.absolute)
                    {
                        // An absolute discount is capped at the fee's total and booked as one
                        // unit. Example: rate 30 on a total of 20 gives PREIS −20, EBAS 1.
                        target.PREIS = (-1) * Math.Min(e2a.ComputeTotal(), discountDetails.Rate);
                        target.EBAS = kEbas;
                        target.AUTO = "N";
                        target.ERMGRUPPE = null;
                        target.ERMSATZ = null;
                    }
                    else if (discountDetails.Type == DiscountType.relative)
                    {
                        // A relative line keeps the fee's quantity. Example: 10 % on PREIS 200
                        // gives −20 per unit.
                        target.PREIS = (-1) * discountDetails.Rate / 100 * e2a.PREIS;
                        target.ERMGRUPPE = null;
                        target.ERMSATZ = null;
                    }

                    if (discountE2kTemplate != null)
                    {
                        target.ERTRAG_ID = discountE2kTemplate.ERTRAG_ID;
                        target.SK = discountE2kTemplate.SK;
                        target.KT = discountE2kTemplate.KT;
                        target.KST = discountE2kTemplate.KST;
                    }

                }
                else if (discountDetails.Type == DiscountType.relative)
                {
                    // Without a template the fee line itself is reduced. Example: 10 % on 200
                    // gives 180, with ERMSATZ 10.
                    e2a.PREIS = (100 - discountDetails.Rate) / 100 * e2a.PREIS;
                    e2a.ERMGRUPPE = discountDetails.Justification;
                    e2a.ERMSATZ = discountDetails.Rate;
                }
            }

            return target;
        }

        /// <summary>
        /// Moves a registration to another participant and firm and resets DATUM to now. Debitor,
        /// account and invoice values are changed only when given (non-blank text, id above 0).
        /// </summary>
        public static void Umbuchen(this IOrmLiteDbContext db, ANMELDUNG anm, int teilnId, int firmaId, string debitor, int kontoId, string rechnung, int rechnungId, bool save = true)
        {
            // Participant and firm are always overwritten, even with 0.
            anm.TEILN_ID = teilnId;
            anm.FIRMA_ID = firmaId;

            anm.DATUM = DateTime.Now;

            if (!string.IsNullOrWhiteSpace(debitor))
            {
                anm.DEBITOR = debitor;
            }

            if (kontoId > 0)
            {
                anm.KONTO_ID = kontoId;
            }

            if (!string.IsNullOrWhiteSpace(rechnung))
            {
                anm.RECHNUNG = rechnung;
            }

            if (rechnungId > 0)
            {
                anm.RECHNUNG_ID = rechnungId;
            }

            if (save)
            {
                // OrmLite Save inserts or updates by primary key; with save false the caller must
                // persist the object.
                db.Connection.Save(anm);
            }
        }

        /// <summary>
        /// Cancels a registration: every fee line without SDATUM is settled today and countered by
        /// a storno copy with negated price; then status, date, reason and totals are updated and
        /// the counters refreshed, all in one local transaction.
        /// </summary>
        public static void Abmelden(this IOrmLiteDbContext db, ANMELDUNG anm, string abmeldegrund, string abmeldenote = null)
        {
            const int kingFaktor = -1;
            int cs = kingFaktor;
            var course = db.Connection.SingleById<KURS>(anm.KURS_ID);

            // The course is read before the transaction opens because it is needed for the counter
            // refresh at the end.
            using (var tx = db.BeginTransaction(DbTransactionScope.Local))
            {
                // don't add PAR2ANM records on cancellation/removal
                db.Connection.Delete<PAR2ANM>(x => x.ANMELD_ID == anm.Id);

                // neuesSoll is the total of all fee lines before the storno copies are added.
                var e2aList = db.Connection.Select<ERTRAG2ANMELD>(x => x.ANMELD_ID == anm.Id);
                decimal neuesSoll = 0;
                decimal diff = 0;
                if (e2aList != null)
                {
                    neuesSoll = e2aList.Sum(x => x.ComputeTotal());

                    // Lines that already have SDATUM get no storno copy and stay in SOLL.
                    foreach (var e2a in e2aList.Where(x => !x.SDATUM.HasValue))
                    {
                        e2a.SDATUM = DateTime.Today;
                        db.Connection.Save(e2a);

                        // The saved object is reused as the storno copy: new id, no SDATUM,
                        // negated price, ZAHLFORM "Storno" and cleared SEPA dates. Afterwards the
                        // in-memory list describes the storno rows.
                        e2a.Id = db.GetNextId(1);
                        e2a.SDATUM = null;
                        e2a.PREIS = e2a.PREIS * cs;
                        e2a.ZAHLFORM = "Storno";
                        e2a.ClearSepaDates();

                        db.Connection.Insert(e2a);

                        diff += e2a.ComputeTotal();
                    }
                }

                anm.STATUS = "Abgemeldet";
                anm.ABDATUM = DateTime.Today;
                anm.ABMELDEGRUND = abmeldegrund.Truncate(50, false);
                // A null IST is turned into 0 so that REST is always defined; the cancellation
                // reason is cut to 50 characters.
                anm.SOLL = neuesSoll + diff;
                anm.IST = anm.IST.GetValueOrDefault();
                anm.REST = anm.SOLL - anm.IST;

                if (!string.IsNullOrWhiteSpace(abmeldenote))
                {
                    // A given cancellation note replaces INFO instead of being appended to it.
                    anm.INFO = abmeldenote;
                }
                db.Connection.Update(anm);

                // Refresh variation counter
                if (anm.KURS_VARIANTE_TYP == "Anwesenheits-Art")
                {
                    db.Connection.RefreshVariationAttendanceCounters(course.Id);
                }

                // refresh attendance counters
                db.Connection.RefreshAttendanceCounters(course);

                tx.Commit();
            }
        }

        /// <summary>
        /// Rebuilds the totals from the database: SOLL is the sum of PREIS × EBAS of the fee lines,
        /// IST the sum of booked amounts, both cast to two decimals. Example: fees 120 and payments
        /// 50 give Rest 70. Without rows a sum is null, so Soll and Ist stay null while Rest treats
        /// them as 0.
        /// </summary>
        public static AnmeldungSaldo ComputeTotals(this IOrmLiteDbContext db, int anmeldId, bool save = false)
        {
            if (anmeldId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(anmeldId), "AnmeldId must be greater than 0.");
            }

            // Lines with a price or quantity of 0 are excluded, which does not change the sum.
            var soll = db.Connection.Scalar<decimal?>("SELECT cast(sum(preis*ebas) as decimal(16,2)) FROM ertrag2anmeld WHERE anmeld_id = @anmeldId AND preis != 0 AND ebas != 0", new { anmeldId });

            var ist = db.Connection.Scalar<decimal?>("SELECT cast(sum (betrag) as decimal(16,2)) FROM buch2anmeld WHERE anmeld_id = @anmeldId AND betrag != 0 ", new { anmeldId });

            var effetiveToComputeOn = new AnmeldungSaldo
            {
                Soll = soll,
                Ist = ist,
                Rest = soll.GetValueOrDefault(0.0M) - ist.GetValueOrDefault(0.0M)
            };
            // Writes back only on request; by default the caller receives the figures without
            // touching the row.
            if (save)
            {
                UpdateTotals(db, anmeldId, effetiveToComputeOn);
            }

            return effetiveToComputeOn;
        }

        /// <summary>
        /// Writes the three totals of one registration directly; an id of 0 or less, or a missing
        /// saldo, throws before anything is written.
        /// </summary>
        public static void UpdateTotals(this IOrmLiteDbContext db, int anmeldId, AnmeldungSaldo saldo)
        {
            if (anmeldId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(anmeldId), "AnmeldId must be greater than 0.");
            }
            if (saldo == null)
            {
                throw new ArgumentNullException(nameof(saldo));
            }

            // SOLL, IST and REST are written as given, with no check that REST equals SOLL − IST.
            db.Connection.ExecuteNonQuery("UPDATE anmeldung SET soll = @soll, ist = @ist, rest = @rest WHERE anmeld_id = @anmeldId",
                new
                {
                    soll = saldo.Soll,
                    ist = saldo.Ist,
                    rest = saldo.Rest,
                    anmeldId
                });
        }
    }
}
