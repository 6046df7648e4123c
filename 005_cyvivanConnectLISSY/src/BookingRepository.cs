/*
 * Carries out bookings in LISSY through the registration helpers. ProcessOrder registers each
 * attendant of an order's course items and writes the resulting registration ids and levels back
 * onto the order. AcceptPayment and ChangePayment later read those ids through
 * GetInternalRegistrationInfos to book or re-route the open fees.
 * ProcessExternalCooperationRegistrations keeps the local copy of a cooperation course in line
 * with what partners report, either as per-person registrations linked in
 * CooperationCourseAttendee or as a count held on each partner's placeholder participant. The
 * balance methods turn a credit total into a voucher registration and pay registrations from
 * credit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.LISSY.Repositories;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using Localization = cyvivan.Connect.ServiceInterface.Localization;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// Bookings in LISSY: the order repository (LissyOrderRepository) plus the registration steps,
    /// which the LISSY extensions already hold: a participant per address
    /// (TeilnehmerExtensions), registrations with their fees (AnmeldungExtensions.Anmelden,
    /// FeesManager), payments and the credit account (Ertrag2AnmeldExtensions,
    /// Buch2AnmeldExtensions).
    /// </summary>
    public class BookingRepository : LissyOrderRepository, IBookingRepository
    {
        /// <summary>
        /// Optional; when set, its Translate method is passed to Anmelden as TranslateSql,
        /// otherwise null is passed.
        /// </summary>
        public ISqlTranslator SqlTranslator { get; set; }
        /// <summary>
        /// Used only in the count mode of the cooperation import, to find the partner vendor and
        /// its placeholder person.
        /// </summary>
        public CoopVendorRepository CoopVendorRepository { get; set; }

        /// <summary>Reports attendants already registered for the course (by the address's participant).</summary>
        public void ValidateOrderDetail(IOrmLiteDbContext dbContext, InternalOrderDetailInfo orderDetailInfo)
        {
            var od = orderDetailInfo.OrderDetail;
            var kursId = od.CourseId.LocalId.ToInt();
            // A course id that converts to 0 or less, or an item without attendants, ends the
            // check without reporting anything.
            if (kursId <= 0 || od.Attendants.IsNullOrEmpty())
                return;

            // Both lookups come from one load: by address id, since an address can hold several
            // registrations, and by registration id.
            var registrations = dbContext.LoadExistingRegistrations(kursId);
            // The status conversions pass false as their last flag; the access code reservation
            // limit defaults to 5 when it is not configured.
            od.CheckExistingRegistrations(
                registrations.ToLookup(x => x.AdressenId.ToString()),
                registrations.ToSafeDictionary(x => x.Id.ToString()),
                (reg, o) => reg.STATUS.ToRegistrationLevel(o, false),
                (reg, att, o) => reg.STATUS.IsUpgradable(o, att, false),
                ConfigurationManager.Settings.BookingOptions.AccessCodeReservationLimit ?? 5);
        }

        /// <summary>
        /// Registers every attendant of the order's courses: the attendant's address gets a
        /// participant when it has none, then AnmeldungExtensions.Anmelden books the seats with
        /// their fees (waiting list when the course is full). The attendant takes the ids and the
        /// level of its registrations.
        /// </summary>
        public void ProcessOrder(IOrmLiteDbContext dbContext, InternalOrder internalOrder)
        {
            internalOrder.ThrowIfNull(nameof(internalOrder));
            // Without PaymentDetails the whole chain yields null, and that null is passed on to
            // Anmelden.
            var zahlform = internalOrder.PaymentDetails?.PaymentMethod.ToZahlform();
            var kontoId = StringHelper.ToInt(internalOrder.BankAccount?.Id);
            // Only a positive billingRecipientId counts as a separate recipient. It then switches
            // both recipient texts below from "Teilnehmer" to "Rechnungsempfänger".
            var billingRecipientId = StringHelper.ToInt(internalOrder.BillingRecipientPerson?.PersonId.LocalId);

            // Only course items that have attendants are booked; all other items keep their
            // BookingStatus.
            foreach (var odInfo in internalOrder.GetOrderDetailInfos().Where(x => x.OrderDetail.IsCourse && x.OrderDetail.HasAttendants))
            {
                var od = odInfo.OrderDetail;
                // A missing course throws NotFoundException for the whole order; attendants
                // already registered under earlier items are not undone by this method.
                var kurs = dbContext.Connection.SingleById<KURS>(od.CourseId.LocalId.ToInt())
                    ?? throw new NotFoundException($"Kurs {od.CourseId} wurde nicht gefunden.");

                // Attendants marked Skip get no registration, and their fields stay as they are.
                foreach (var att in od.Attendants.Where(x => x.RegistrationLevel != RegistrationLevel.Skip))
                {
                    // The attendant's PersonId is an ADRESSEN id; a participant row is found or
                    // created for that address and carries the registration.
                    var adr = dbContext.Connection.SingleById<ADRESSEN>(att.PersonId.LocalId.ToInt())
                        ?? throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(att.PersonId));
                    var tn = dbContext.GetOrCreateTeilnehmer(adr);

                    // A quantity below 1 is raised to 1, so 0 books one seat. The status is
                    // derived from the level according to the item type. The company comes from
                    // the participant, or 0 when it has none.
                    var par = new AnmeldenParams(kurs.Id, tn.Id, Math.Max(1, att.Quantity), att.RegistrationLevel.ToStatus(od.Type), zahlform,
                        "Internet", billingRecipientId > 0 ? "Rechnungsempfänger" : "Teilnehmer", kontoId, billingRecipientId > 0 ? "Rechnungsempfänger" : "Teilnehmer",
                        billingRecipientId, tn.FIRMA_ID.GetValueOrDefault(), discountDetails: att.Fees?.AppliedDiscount?.DiscountDetails,
                        info: od.Note, orderId: internalOrder.Id)
                    {
                        Kurs = kurs,
                        Teilnehmer = tn,
                        Attendant = att,
                        OrderDetail = od,
                        Type = od.Type,
                        IsMainModule = od.IsMainModule,
                        TranslateSql = SqlTranslator != null ? SqlTranslator.Translate : (Func<string, string>)null,
                        Quelle = "cyvivan.Connect",
                    };

                    // Anmelden returns a list of registrations for the attendant; all of them are
                    // linked to it.
                    var registrations = dbContext.Anmelden(par);
                    // A confirmed reservation keeps the links (ITEM_ATT2REG) it was saved with; a new one would be saved beside them.
                    att.InternalRegistrations = registrations.Select(x => att.InternalRegistrations?.FirstOrDefault(r => r.InternalId == x.Id)
                        ?? new InternalRegistration { AttendantId = att.Id, InternalId = x.Id }).ToList();
                    // The first registration's stored status sets the level, so a booking that
                    // ends up on the waiting list shows as such on the attendant.
                    att.RegistrationLevel = registrations.First().STATUS.ToRegistrationLevel(od, false);
                }
                // Set only after every attendant of the item is registered, so an exception leaves
                // the item not Completed.
                od.BookingStatus = BookingStatus.Completed;
            }
        }

        /// <summary>LISSY takes no supervised (XML) registrations; such orders are booked with ProcessOrder.</summary>
        public List<string> ProcessSupervisedOrder(IOrmLiteDbContext dbContext, InternalOrder internalOrder)
        {
            // Every call throws, whatever the order holds.
            throw new NotSupportedException("Betreute Anmeldungen (XML) werden von LISSY nicht unterstützt.");
        }

        /// <summary>Books the open fees of the order's registrations as paid by e-payment.</summary>
        public void AcceptPayment(IOrmLiteDbContext dbContext, InternalOrder order, EpaymentTransactionInfo epaymentTransactionInfo)
        {
            // The info text is trimmed and cut to 50 characters. For example, provider "X" with
            // transaction "42" gives "Epayment X 42", and with both null it is just "Epayment".
            var info = $"Epayment {epaymentTransactionInfo?.ProviderName} {epaymentTransactionInfo?.TransactionId}".Trim().Truncate(50, false);
            // All fees of all registrations are booked in one write transaction; an exception
            // before Commit leaves the transaction uncommitted.
            using (var tx = dbContext.BeginTransaction(DbTransactionScope.Write))
            {
                // Non-positive registration ids are dropped, and a registration listed twice is
                // handled once.
                foreach (var regId in order.GetInternalRegistrationInfos().Select(x => x.InternalRegistrationId.ToInt()).Where(x => x > 0).Distinct())
                {
                    var anm = dbContext.Connection.SingleById<ANMELDUNG>(regId);
                    // Only fees that are outstanding and not paid are booked.
                    foreach (var fee in dbContext.GetErtrag2AnmeldDetails(regId, false).Select(x => x.Ertrag2Anmeld).Where(x => x.IsOutstanding() && !x.IsPayed()))
                    {
                        // A missing company or account is taken from the registration, and the
                        // account falls back to 0 when the registration has none either.
                        fee.FIRMA_ID = fee.FIRMA_ID ?? anm.FIRMA_ID;
                        fee.KONTO_ID = fee.KONTO_ID ?? anm.KONTO_ID ?? 0;
                        dbContext.Verbuche(fee, anm, info, b2AInfo: info);
                    }
                }
                tx.Commit();
            }
        }

        /// <summary>Changes the payment form (and account) of the order's registrations and of their open fees.</summary>
        public void ChangePayment(IOrmLiteDbContext DbContext, InternalOrder order, PaymentDetails newPaymentDetails)
        {
            var zahlform = newPaymentDetails.PaymentMethod.ToZahlform();
            var kontoId = StringHelper.ToInt(newPaymentDetails.BankAccountId);
            // Each registration is updated together with its fees before the next one; no
            // transaction is opened here.
            foreach (var regId in order.GetInternalRegistrationInfos().Select(x => x.InternalRegistrationId.ToInt()).Where(x => x > 0).Distinct())
            {
                var anm = DbContext.Connection.SingleById<ANMELDUNG>(regId);
                anm.ZAHLFORM = zahlform.Zahlform;
                anm.NEUFORM = zahlform.Neuform;
                // A new account id of 0 or less keeps the registration's current account.
                if (kontoId > 0)
                    anm.KONTO_ID = kontoId;
                DbContext.Connection.Update(anm);

                // Only outstanding, unpaid fees change; paid fees keep their old payment form.
                // Each fee takes the registration's account as it stands after the change.
                foreach (var fee in DbContext.Connection.Select<ERTRAG2ANMELD>(x => x.ANMELD_ID == regId).Where(x => x.IsOutstanding() && !x.IsPayed()))
                {
                    fee.ZAHLFORM = zahlform.Zahlform;
                    fee.KONTO_ID = anm.KONTO_ID;
                    // A direct debit ("Abbuchung") fee that has a DATUM gets its SEPA dates
                    // computed; any other form, or a fee without DATUM, has them cleared.
                    if (fee.ZAHLFORM == "Abbuchung" && fee.DATUM.HasValue)
                        fee.ComputeSepaDates(DbContext);
                    else
                        fee.ClearSepaDates();
                    DbContext.Connection.Update(fee);
                }
            }
        }

        /// <summary>
        /// Brings the registrations that partners report for a cooperation course into the local
        /// copy: with masterSignup each reported person gets a registration of their own,
        /// otherwise each partner holds as many registrations on its placeholder participant as
        /// it reports.
        /// </summary>
        public void ProcessExternalCooperationRegistrations(IOrmLiteDbContext dbContext, GlobalId masterCourseId, List<CooperationParticipant> cooperationParticipants, bool masterSignup, bool skipImportDate)
        {
            // The cooperation course is found by the master id in its full GlobalId string form.
            var coopCourse = dbContext.Connection.Single<CooperationCourse>(cc => cc.MasterCourseId == masterCourseId.ToString());
            if (coopCourse == null)
            {
                log.Error($"v2g - Kooperationskurs {masterCourseId} konnte nicht gefunden werden. Referenz Anmeldungen können nicht importiert werden.");
                // Without the course nothing is imported, and the import date stays unchanged.
                return;
            }
            // Entries for this vendor itself are skipped; when no partner is left, the import date
            // is not updated either.
            var partners = cooperationParticipants.Safe().Where(cp => cp.VendorId.ToString() != State.VendorId).ToList();
            if (partners.Count == 0)
                return;

            var kursId = coopCourse.CourseId.ToInt();
            foreach (var partner in partners)
            {
                if (masterSignup)
                    ProcessMasterCooperationRegistrations(dbContext, kursId, partner);
                else
                    ProcessCooperationRegistrationCount(dbContext, kursId, partner);
            }

            // With skipImportDate, LastRegistrationImportAt stays unchanged;
            // GetLastCooperationImportDate reads this value. It is stored in local time.
            if (!skipImportDate)
            {
                coopCourse.LastRegistrationImportAt = DateTime.Now;
                dbContext.Connection.Save(coopCourse);
            }
        }

        /// <summary>
        /// Keeps the number of "Angemeldet" registrations on the partner's placeholder participant
        /// equal to the partner's reported total of normal plus online registrations. For example,
        /// 3 + 2 reported with 2 current adds 3 in one Anmelden call, and 1 reported with 4 current
        /// cancels 3.
        /// </summary>
        private void ProcessCooperationRegistrationCount(IOrmLiteDbContext dbContext, int kursId, CooperationParticipant partner)
        {
            var count = partner.RegistrationCount + partner.RegistrationOnlineCount;
            // The two flags are true only when the partner reports registrations; a vendor without
            // a PersonId ends the method.
            var vendor = CoopVendorRepository.GetVendor(dbContext, partner.VendorId, partner.VendorName, count > 0, count > 0);
            if (vendor?.PersonId == null)
                return;

            // The vendor's person is an ADRESSEN row whose TEILN_ID is the placeholder
            // participant; a null TEILN_ID becomes 0.
            var teilnId = dbContext.Connection.SingleById<ADRESSEN>(vendor.PersonId.Value).TEILN_ID.GetValueOrDefault();
            // Only "Angemeldet" rows count, so waiting-list or cancelled rows are neither counted
            // nor cancelled.
            var current = dbContext.Connection.Select<ANMELDUNG>(x => x.KURS_ID == kursId && x.TEILN_ID == teilnId && x.STATUS == "Angemeldet");
            if (count > current.Count)
            {
                dbContext.Anmelden(new AnmeldenParams(kursId, teilnId, count - current.Count, info: "cyvivanKOOP Anmeldung von " + vendor.VendorName)
                {
                    CoopRegistration = true,
                    Anmeldungen = new List<ANMELDUNG>(),
                    Quelle = "cyvivanKOOP",
                    TranslateSql = SqlTranslator != null ? SqlTranslator.Translate : (Func<string, string>)null,
                });
                log.Info($"v2g - {count - current.Count} neue Referenz-Anmeldungen zum Kurs {kursId} für {vendor.VendorName}");
            }
            // Skip(count) keeps the first count rows in the order Select returned them and cancels
            // the rest; when count is not below the current number, nothing is cancelled.
            foreach (var anm in current.Skip(count))
            {
                dbContext.Abmelden(anm, "cyvivanKOOP");
                log.Info($"v2g - Referenz-Anmeldung {anm.Id} zum Kurs {kursId} für {vendor.VendorName} entfernt");
            }
        }

        /// <summary>
        /// Gives each person a partner reports an address, participant and registration of their
        /// own. Each registration is linked in CooperationCourseAttendee by external registration
        /// id and course, so a repeated import finds the link and does not register the person
        /// again.
        /// </summary>
        private void ProcessMasterCooperationRegistrations(IOrmLiteDbContext dbContext, int kursId, CooperationParticipant partner)
        {
            foreach (var reg in partner.Registrations.Safe())
            {
                var externalId = reg.RegistrationId.ToString();
                var link = dbContext.Connection.Single<CooperationCourseAttendee>(x => x.ExternalRegistrationId == externalId && x.CourseId == kursId.ToString());
                if (link == null)
                {
                    // A cancellation reported for an unknown registration creates nothing.
                    if (reg.RegistrationLevel == RegistrationLevel.Cancelled)
                        continue;
                    var adr = dbContext.CreateAdresseSkeleton();
                    adr.VORNAME = reg.FirstName.Truncate(248);
                    // When the last name is missing, the partner's name is used instead; both
                    // names are cut to 248 characters.
                    adr.NAME = reg.LastName.WithDefault(partner.VendorName).Truncate(248);
                    adr.EMAIL = reg.Email;
                    adr.TELEFON = reg.Phone;
                    adr.GESCHLECHT = reg.Gender;
                    adr.BEMERKUNG = "cyvivanKOOP Anmeldung von " + partner.VendorName;
                    // The address is inserted first, so the participant and the link can refer to
                    // its id.
                    dbContext.Connection.Insert(adr);
                    var tn = dbContext.GetOrCreateTeilnehmer(adr);
                    // One seat is booked at the reported level, and the first registration
                    // returned is the one linked.
                    var anm = dbContext.Anmelden(new AnmeldenParams(kursId, tn.Id, 1, reg.RegistrationLevel.ToStatus(OrderDetailType.Course), info: "cyvivanKOOP Anmeldung von " + partner.VendorName)
                    {
                        CoopRegistration = true,
                        Anmeldungen = new List<ANMELDUNG>(),
                        Quelle = "cyvivanKOOP",
                    }).First();
                    dbContext.Connection.Insert(new CooperationCourseAttendee
                    {
                        ExternalRegistrationId = externalId,
                        ExternalPersonId = reg.PersonId.ToString(),
                        PersonId = adr.Id,
                        RegistrationId = anm.Id,
                        RegistrationLevel = reg.RegistrationLevel,
                        CourseId = kursId.ToString(),
                    });
                }
                else if (reg.RegistrationLevel == RegistrationLevel.Cancelled && link.RegistrationLevel != RegistrationLevel.Cancelled)
                {
                    // Only a change to Cancelled is applied: the local registration is cancelled
                    // if it still exists, and the link is marked Cancelled either way, so later
                    // imports leave it alone. Any other level change leaves both the link and the
                    // registration as they are.
                    var anm = dbContext.Connection.SingleById<ANMELDUNG>(link.RegistrationId);
                    if (anm != null)
                        dbContext.Abmelden(anm, "cyvivanKOOP");
                    link.RegistrationLevel = RegistrationLevel.Cancelled;
                    dbContext.Connection.Update(link);
                }
            }
        }

        /// <summary>
        /// Writes each attendee's extra data through the SQL templates Booking/SetDynamicData (with
        /// @booking_id, the registration) and Booking/DynamicDataParamsList (the accepted keys,
        /// comma separated); returns the items that failed, each with its ErrorMessage.
        /// </summary>
        public List<AttendeeDynamicDataContainer> BulkSetAttendeeDynamicData(IOrmLiteDbContext dbContext, List<AttendeeDynamicDataContainer> dynamicAttendeeData)
        {
            var failed = new List<AttendeeDynamicDataContainer>();
            // Both templates are read once for the whole batch; if either is missing, every item
            // fails with the template message.
            var setQuery = ConfigurationManager.SqlTemplates.GetQuery("Booking", "SetDynamicData", default(SqlCommandType));
            var paramsQuery = ConfigurationManager.SqlTemplates.GetQuery("Booking", "DynamicDataParamsList", default(SqlCommandType));
            foreach (var data in dynamicAttendeeData)
            {
                string error = null;
                var anmeldId = data.InternalRegistrationId.GetValueOrDefault();
                // The checks run in order and the first error wins. An item needs a registration
                // id or both a complete course and person id, then some data, then both templates.
                if (anmeldId <= 0 && (!data.CourseId.IsComplete() || !data.PersonId.IsComplete()))
                    error = "Weder Anmelde-Id noch PersonId+CourseId wurden angegeben.";
                else if (OperationsExtensions.IsNullOrEmpty(data.DynamicData))
                    error = "Keine dynamischen Daten zum Setzen vorhanden.";
                else if (string.IsNullOrEmpty(setQuery?.Statement) || string.IsNullOrEmpty(paramsQuery?.Statement))
                    error = "Fehlende SQL-Templates für das Setzen der dynamischen Daten.";

                // The accepted keys come from the comma-separated params template and are compared
                // without regard to case; for example "a, b ,C" accepts a, b and c.
                var expected = new HashSet<string>((paramsQuery?.Statement ?? string.Empty).Split(',').Select(x => x.Trim()), StringComparer.OrdinalIgnoreCase);
                // Keys are checked only for items that passed the earlier checks.
                var unexpected = error == null ? data.DynamicData.Keys.Where(k => !expected.Contains(k)).ToList() : new List<string>();
                if (unexpected.Count > 0)
                    error = "Unerwartete Parameter in DynamicData: " + string.Join(", ", unexpected) + ".";

                if (error == null && anmeldId <= 0)
                {
                    var kursId = data.CourseId.ToInt();
                    var adrId = data.PersonId.ToInt();
                    // Without a registration id, the registration is looked up by course and
                    // address, and the id found is written back onto the item.
                    anmeldId = dbContext.LoadExistingRegistrations(kursId).FirstOrDefault(x => x.AdressenId == adrId)?.Id ?? 0;
                    if (anmeldId <= 0)
                        error = "Anmeldung wurde nicht gefunden.";
                    else
                        data.InternalRegistrationId = anmeldId;
                }

                if (error == null)
                {
                    // Every accepted key is passed, as null when the item does not set it, so the
                    // statement can name all of them. booking_id is set last and replaces any key
                    // of that name.
                    var sqlParams = expected.ToDictionary(x => x, x => (object)null, StringComparer.OrdinalIgnoreCase);
                    foreach (var item in data.DynamicData)
                        sqlParams[item.Key] = item.Value;
                    sqlParams["booking_id"] = anmeldId;
                    // Exactly one updated row counts as success; zero rows, or more than one,
                    // fails the item.
                    if (dbContext.Connection.ExecuteNonQuery(setQuery.Statement, sqlParams) != 1)
                        error = "Es wurde beim Speichern kein Datensatz aktualisiert.";
                }

                // Failed items carry their message, and only they are returned, so an empty list
                // means every item was written.
                if (error != null)
                {
                    data.ErrorMessage = error;
                    failed.Add(data);
                }
            }
            return failed;
        }

        /// <summary>Throws unless the person has credit (Guthaben) on the credits account.</summary>
        public void ValidateUserBalance(IOrmLiteDbContext dbContext, GlobalId userAccountId)
        {
            // A credit total of zero or less throws. Looking up the participant creates it for the
            // address when it does not exist yet.
            if (dbContext.GetCreditsTotal(GetTeilnId(dbContext, userAccountId)) <= 0)
                throw new Exception("Es ist kein Guthaben zur Umwandlung vorhanden.");
        }

        /// <summary>
        /// Registers the person for the voucher course with the balance as its fee ("Ausgestellt"), of the fee type
        /// (ERTRAG) of the course's fee line, and returns the registration id.
        /// </summary>
        public int SignupVariableCouponCourse(IOrmLiteDbContext dbContext, string balanceConversionCouponCourseId, decimal balance, GlobalId userAccountId)
        {
            var kurs = dbContext.Connection.SingleById<KURS>(balanceConversionCouponCourseId.ToInt())
                ?? throw new Exception("Gutscheinkurs zur Guthabenumwandlung wurde nicht gefunden.");
            // One seat with status "Ausgestellt" and cash payment, plus an extra fee equal to the
            // balance. The fee type is that of the course's first ERTRAG2KURS line, or null when
            // the course has none.
            var registrations = dbContext.Anmelden(new AnmeldenParams(kurs.Id, GetTeilnId(dbContext, userAccountId), 1, "Ausgestellt",
                new ZahlformContainer("Barzahlung"), info: "Umwandlung von Guthaben")
            {
                Kurs = kurs,
                Anmeldungen = new List<ANMELDUNG>(),
                ExtraFees = new List<CourseFee> { new CourseFee { Description = "Gutschein", RegularFee = balance, Quantity = 1,
                    FeeTemplateId = dbContext.Connection.Select<ERTRAG2KURS>(e2k => e2k.KURS_ID == kurs.Id).FirstOrDefault()?.ERTRAG_ID.ToString() } },
                TranslateSql = SqlTranslator != null ? SqlTranslator.Translate : (Func<string, string>)null,
            });
            return registrations.First().Id;
        }

        /// <summary>
        /// Pays the open fees of the registration from the person's credit account; without
        /// allowPartialPayment the credit must cover the whole rest.
        /// </summary>
        public void PayRegistrationWithUserBalance(IOrmLiteDbContext dbContext, GlobalId userAccountId, int internalRegId, bool allowPartialPayment = false)
        {
            var anm = dbContext.Connection.SingleById<ANMELDUNG>(internalRegId)
                ?? throw new NotFoundException($"Anmeldung {internalRegId} wurde nicht gefunden.");
            // The check uses REST as stored, with null counting as 0. For example, credit 30
            // against REST 50 throws unless partial payment is allowed.
            if (!allowPartialPayment && dbContext.GetCreditsTotal(anm.TEILN_ID) < anm.REST.GetValueOrDefault())
                throw new Exception("Das Guthaben reicht zur Bezahlung der Anmeldung nicht aus.");
            var kurs = dbContext.Connection.SingleById<KURS>(anm.KURS_ID);
            // The booking text is the course number and title, trimmed. All fee details of the
            // registration are handed to PayWithCredits.
            dbContext.PayWithCredits(anm, $"{kurs?.KNR} {kurs?.TITEL1}".Trim(), dbContext.GetErtrag2AnmeldDetails(internalRegId, false).ToArray());
        }

        /// <summary>
        /// Maps a person GlobalId to the participant id of its address, creating the participant
        /// when missing; a missing address throws UserAccountNotFoundException.
        /// </summary>
        private static int GetTeilnId(IOrmLiteDbContext dbContext, GlobalId personId)
        {
            var adr = dbContext.Connection.SingleById<ADRESSEN>(personId.LocalId.ToInt())
                ?? throw new UserAccountNotFoundException(Localization.Booking.UserAccountNotFoundBody.Fmt(personId));
            return dbContext.GetOrCreateTeilnehmer(adr).Id;
        }
    }
}
