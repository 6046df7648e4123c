/*
 * Books web orders into Privoria's registration tables and reads their state back. ProcessOrder
 * walks the order details that have attendants and sends each one to CancelRegistrations,
 * ConfirmReservations or BookRegistrations. The booking paths write registrations (BELEGUNG), hand
 * their ids to the attendants as InternalId and book debit entries through BookFees. Every seat
 * gained or lost goes through changeAttendeeCount. The loading side (loadExistingRegistrationData,
 * LoadCurrentFees, GetVirtualOrders) splits the same '|'-separated InternalId values to fetch
 * registrations and their ZAHLUNG rows. ValidateOrderDetail makes the existence checks that
 * ProcessOrder itself does not make.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using CooperationVendor = cyvivan.Connect.ServiceModel.CooperationVendor;
using CourseType = cyvivan.Connect.ServiceModel.OrderDetailType;

namespace cyvivan.Connect.Privoria
{
    public partial class BookingRepository
    {
        #region IBookingRepository

        /// <summary>
        /// A new registration needs its course in KURSE; a cancellation needs registrations of this course and person
        /// (the attendants' InternalId). Otherwise the line is refused with NotFoundException.
        /// </summary>
        public void ValidateOrderDetail(IOrmLiteDbContext dbContext, InternalOrderDetailInfo orderDetailInfo)
        {
            var od = orderDetailInfo.OrderDetail;
            var courseNumber = od.CourseId.LocalId;
            // The course check runs for every line type, so a cancellation for a course that is no
            // longer in KURSE is refused here too.
            if (!dbContext.Connection.Exists<KURSE>(k => k.NR == courseNumber))
                throw new NotFoundException($"Kurs {od.CourseId} nicht gefunden.");

            if (od.IsRegistrationCancellation())
            {
                foreach (var att in od.Attendants.Safe())
                {
                    // InternalId may hold several registration ids separated by '|'. Empty parts
                    // are dropped, so "12||15" gives [12, 15].
                    var ids = att.InternalId.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.ToInt()).ToList();
                    var personNumber = att.PersonId.ToInt();
                    // The count must equal the number of ids. With ids [12, 15] where only 12
                    // belongs to this course and person, Count returns 1 and the line is refused.
                    // An empty InternalId gives no ids and is refused. A repeated id such as
                    // "12|12" counts once in the database but twice in ids, so it is refused as
                    // well.
                    if (ids.Count == 0 || dbContext.Connection.Count<BELEGUNG>(b => ids.Contains(b.Id) && b.KNR == courseNumber && b.TNR == personNumber) != ids.Count)
                        throw new NotFoundException($"Anmeldung {att.InternalId} von {att.PersonId} zu Kurs {od.CourseId} nicht gefunden.");
                }
            }
        }

        /// <summary>
        /// Books the order into Privoria. Per course one registration (BELEGUNG) for each attendee, the payer of a
        /// company or linked order included, with the debit entries of the fees it handles (ZAHLUNG, SOLL_IST "S");
        /// the registration ids go back to the attendees (InternalId). A cancellation cancels the attendees'
        /// registrations (status "S", or "Z" when fees remain); a reservation confirmation sets the status of the
        /// reserved registrations (the attendants' InternalId) to the attendants' level and books the fees of those
        /// booked now. A course that fails is marked Failed with a protocol
        /// entry and the others are still booked; publications on main modules are skipped.
        /// </summary>
        public void ProcessOrder(IOrmLiteDbContext dbContext, InternalOrder internalOrder)
        {
            internalOrder.ThrowIfNull(nameof(internalOrder));
            // Read once and passed down, so every registration and fee entry of the order takes
            // the same version branch (BELEGUNG constructor, zpf, kursgeb_id).
            var isPrivoriaV5 = State.IsPrivoriaV5();

            // Details without attendants, and publications on a main module, are not touched at
            // all. Their BookingStatus keeps whatever value it had.
            foreach (var odInfo in internalOrder.GetOrderDetailInfos().Where(x => x.OrderDetail.HasAttendants
                         && !(x.OrderDetail.IsMainModule && x.OrderDetail.Type == CourseType.Publication)).ToList())
            {
                var od = odInfo.OrderDetail;
                // The try wraps one order detail at a time. An exception stops only that detail,
                // and this method does not undo rows already written for it before the failure.
                try
                {
                    // The checks run in a fixed order: cancellation first, then reservation
                    // confirmation. Anything else is booked as a new registration.
                    if (od.IsRegistrationCancellation())
                        CancelRegistrations(dbContext, od);
                    else if (od.IsReservationConfirmation())
                        ConfirmReservations(dbContext, odInfo, isPrivoriaV5);
                    else
                        BookRegistrations(dbContext, odInfo, isPrivoriaV5);

                    // Reached only when the chosen path returned without throwing.
                    od.BookingStatus = BookingStatus.Completed;
                }
                catch (Exception ex)
                {
                    log.Error($"Anmeldung für Benutzer {internalOrder.UserAccount} zu Kurs {od.Course} konnte nicht angelegt werden.", ex);
                    // The protocol goes to all recipients and carries the exception message. The
                    // loop then continues with the next detail.
                    internalOrder.AddProtocol("Anmeldung", $"Anmeldung für Benutzer {internalOrder.UserAccount} zu Kurs {od.Course} konnte nicht angelegt werden: {ex.Message}",
                        routingKey: "error.booking.course", recipient: ProtocolRecipient.All);
                    od.BookingStatus = BookingStatus.Failed;
                }
            }
        }

        private void BookRegistrations(IOrmLiteDbContext dbContext, InternalOrderDetailInfo odInfo, bool isPrivoriaV5)
        {
            var order = odInfo.Order;
            var od = odInfo.OrderDetail;
            // The context supplies the virtual attendees and payer, the aggregated fees and the
            // company mode used below.
            var odCtx = CreateOrderDetailsHelperContext(ConfigurationManager, odInfo, isPrivoriaV5);
            var bookingOptions = ConfigurationManager.Settings.BookingOptions;
            // The payment method and the course's fee lines are looked up once per detail and
            // shared by all its attendees.
            var zahlart = this.GetZahlart(order);
            var kursGebs = dbContext.Connection.Select<KURS_GEB>(x => x.KNR == od.CourseId.LocalId);

            // Virtual attendees come before the real ones. When the virtual payer is among them,
            // its registration is inserted first, and its id is already in payerBelegId when the
            // others are booked.
            var attendees = odCtx.VirtualAttendees.Concat(od.Attendants).ToList();
            // 0 means no payer registration exists yet. Once it is set, every later registration
            // of this detail gets it as FIRMABELEGID.
            var payerBelegId = 0;
            for (var i = 0; i < attendees.Count; i++)
            {
                var attendee = attendees[i];
                var attCtx = CreateAttendeeHelperContext(odCtx, odInfo, attendee);
                var isPayer = attendee == odCtx.VirtualPayerAttendee || attCtx.IsExplicitlyLinkedPayer;
                // Only attendees that handle their own fees get any. The others are booked with
                // ENTGELT 0 and no ZAHLUNG rows.
                var fees = attCtx.HandlesOwnFees ? (attendee.Fees?.Details).Safe().ToList() : new List<CourseFee>();
                // The aggregated fees of the others go onto an explicitly linked payer, not onto
                // the virtual payer. For example, own fees of 100 plus aggregated fees of 250 give
                // ENTGELT 350.
                if (attCtx.HandlesOwnFees && isPayer && odCtx.HasAggregatedFees && attendee != odCtx.VirtualPayerAttendee)
                    fees.AddRange(odCtx.AggregatedFees);

                // The id is drawn before the insert because BookFees and the attendee's InternalId
                // need it.
                var belegung = new BELEGUNG(true, isPrivoriaV5)
                {
                    Id = dbContext.GetNextId<BELEGUNG>(),
                    KNR = od.CourseId.LocalId,
                    TNR = attendee.PersonId.ToInt(),
                    STATUS_1 = attendee.RegistrationLevel.ToStatus1(),
                    ANMELDEART = bookingOptions.BookingSource.IsNullOrEmpty() ? "I" : bookingOptions.BookingSource,
                    ENTGELT = fees.Sum(f => f.TotalFee ?? 0m),
                    ZAHLART = zahlart,
                    BEMERKUNG = attendee.Note.Truncate(255),
                    NURONLINE = "F",
                    HistorieKrit1 = setExtraField(bookingOptions.PrivoriaFreeField1Usage, order.Tan, order.Guest),
                    HistorieKrit2 = setExtraField(bookingOptions.PrivoriaFreeField2Usage, order.Tan, order.Guest),
                    HistorieKrit3 = setExtraField(bookingOptions.PrivoriaFreeField3Usage, order.Tan, order.Guest),
                    HistorieKrit4 = setExtraField(bookingOptions.PrivoriaFreeField4Usage, order.Tan, order.Guest),
                };
                // The open amount starts at the full fee. CouponRepository.PayWithCoupons lowers
                // it later.
                belegung.BET_OFFEN = belegung.ENTGELT;
                // IsDiscounted() is compared with true because it is nullable. A discount id that
                // is not an integer leaves Erm_Grund unset.
                if (attendee.IsDiscounted() == true && int.TryParse(attendee.Fees?.AppliedDiscount?.DiscountDetails?.Id, out var discountId))
                    belegung.Erm_Grund = discountId;
                if (odCtx.CompanyMode && odCtx.CompanyPerson != null)
                    belegung.FIRMA = odCtx.CompanyPerson.PersonId.ToInt();
                if (payerBelegId > 0)
                    belegung.FIRMABELEGID = payerBelegId;
                // The flag tells PopulatePaymentMethod whether this is the first registration in
                // the attendee list.
                PopulatePaymentMethod(belegung, odCtx, attCtx, i == 0);
                dbContext.Connection.Insert(belegung);
                // BookFees copies Id, BELEGNR, KNR and TNR from the registration, so it runs after
                // the registration is filled and inserted.
                BookFees(dbContext, order, belegung, attendee, fees, kursGebs, isPrivoriaV5);

                // The virtual payer's id is kept only in payerBelegId. Every other attendee gets
                // its new registration id as InternalId, replacing any earlier value.
                if (attendee == odCtx.VirtualPayerAttendee)
                    payerBelegId = belegung.Id;
                else
                    attendee.InternalId = belegung.Id.ToString();

                // Only statuses that need a seat raise the course's attendee count.
                if (belegung.STATUS_1.RequiresSeat())
                    changeAttendeeCount(dbContext, belegung.KNR, 1);
            }
        }

        /// <summary>
        /// The debit entries (ZAHLUNG, SOLL_IST "S") of the attendee's fees on its registration, after the course's fee
        /// lines (KURS_GEB).
        /// </summary>
        private void BookFees(IOrmLiteDbContext dbContext, InternalOrder order, BELEGUNG belegung, InternalAttendant attendee, List<CourseFee> fees, List<KURS_GEB> kursGebs, bool isPrivoriaV5)
        {
            foreach (var fee in fees)
            {
                // A fee is matched to a course fee line by id text. Without a match, the first fee
                // line is used. With no fee lines at all, kursGeb is null and the defaults apply:
                // Regular, MINDATE and no MWST.
                var kursGeb = kursGebs.FirstOrDefault(k => k.ID.ToString() == fee.Id) ?? kursGebs.FirstOrDefault();
                var zahlung = new ZAHLUNG(true)
                {
                    KNR = belegung.KNR,
                    TNR = belegung.TNR,
                    TYP = "T",
                    BELEGID = belegung.Id,
                    BELEG = belegung.BELEGNR,
                    zpf = isPrivoriaV5 ? (order.BillToAddressId.IsEmpty() ? belegung.TNR : order.BillToAddressId.ToInt()) : 0,
                    SOLL_IST = "S",
                    ART = "1",
                    GEB_ART = kursGeb?.GEBART ?? (int)PaymentOption.Regular,
                    TEXT = fee.Description.Truncate(60),
                    FAELLIGKEIT = fee.Maturity ?? kursGeb?.FAELLIGKEIT ?? Constants.MINDATE,
                    MWST = kursGeb?.MWST,
                    DP = "F",
                    KONTO = fee.CostAccount ?? kursGeb?.KONTO,
                    KOSTENST = fee.CostCenter,
                };
                // A null kursGeb makes the lifted comparison false, so kursgeb_id stays unset.
                if (isPrivoriaV5 && kursGeb?.ID > 0)
                    zahlung.kursgeb_id = kursGeb.ID;

                // EvalDiscounts yields the same entry again with other amounts, so each one is stored at once.
                foreach (var entry in EvalDiscounts(zahlung, attendee, fee))
                {
                    // Each entry gets its own id just before it is inserted.
                    entry.ID = dbContext.GetNextId<ZAHLUNG>();
                    dbContext.Connection.Insert(entry);
                }
            }
        }

        private void CancelRegistrations(IOrmLiteDbContext dbContext, InternalOrderDetail od)
        {
            foreach (var att in od.Attendants)
            {
                // Ids in InternalId that match no registration are skipped without error here.
                var ids = att.InternalId.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.ToInt()).ToList();
                foreach (var belegung in dbContext.Connection.Select<BELEGUNG>(b => ids.Contains(b.Id)))
                {
                    // The seat state is read before the status changes, because the change may
                    // drop the seat.
                    var hadSeat = belegung.STATUS_1.RequiresSeat();
                    // Each registration is priced on its own. Its debit entries already due count,
                    // so 100 due yesterday and 200 due next month give 100. A null result counts
                    // as 0.
                    var fees = CalculateTotalCancellationFees(dbContext, od, new List<BELEGUNG> { belegung }).GetValueOrDefault();
                    belegung.STATUS_1 = GetCancellationStatus(fees > 0);
                    belegung.AUSTRITT = DateTime.Today;
                    dbContext.Connection.Update(belegung);
                    // The status entry takes person number 0 when TNR is null.
                    CreateStatusEntry(dbContext, belegung.KNR, belegung.TNR.GetValueOrDefault(), belegung.Id, "2", "Abmeldung über cyvivan.Connect", "", "");

                    if (hadSeat)
                        changeAttendeeCount(dbContext, belegung.KNR, -1);
                }
            }
        }

        /// <summary>
        /// The reservation was booked without fees (only a Normal level handles its fees); the registration that turns
        /// into a booking gets the attendee's fees as BookRegistrations books them.
        /// </summary>
        private void ConfirmReservations(IOrmLiteDbContext dbContext, InternalOrderDetailInfo odInfo, bool isPrivoriaV5)
        {
            var kursGebs = dbContext.Connection.Select<KURS_GEB>(x => x.KNR == odInfo.OrderDetail.CourseId.LocalId);
            // Attendants at level Skip keep their reserved registrations as they are.
            foreach (var att in odInfo.OrderDetail.Attendants.Where(x => x.RegistrationLevel != RegistrationLevel.Skip))
            {
                var ids = att.InternalId.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.ToInt()).ToList();
                foreach (var belegung in dbContext.Connection.Select<BELEGUNG>(b => ids.Contains(b.Id)))
                {
                    var hadSeat = belegung.STATUS_1.RequiresSeat();
                    // Fees are booked only when the attendant is Normal and the status really
                    // changes. Confirming an already Normal registration again books no second set
                    // of debit entries.
                    var fees = att.RegistrationLevel == RegistrationLevel.Normal && belegung.STATUS_1 != att.RegistrationLevel.ToStatus1()
                        ? (att.Fees?.Details).Safe().ToList() : new List<CourseFee>();
                    belegung.STATUS_1 = att.RegistrationLevel.ToStatus1();
                    // Without fees, ENTGELT and BET_OFFEN keep their earlier amounts.
                    if (fees.Count > 0)
                        belegung.BET_OFFEN = belegung.ENTGELT = fees.Sum(f => f.TotalFee ?? 0m);
                    dbContext.Connection.Update(belegung);
                    // With an empty fee list, BookFees writes nothing.
                    BookFees(dbContext, odInfo.Order, belegung, att, fees, kursGebs, isPrivoriaV5);
                    // The count moves only when seat need changes. A seatless reservation
                    // confirmed as Normal gives +1, a seat-holding one moved to a seatless level
                    // gives -1, and equal seat need gives no change.
                    if (hadSeat != belegung.STATUS_1.RequiresSeat())
                        changeAttendeeCount(dbContext, belegung.KNR, hadSeat ? -1 : 1);
                }
            }
        }

        /// <summary>
        /// Keeps the course's attendee count (TEIL_AKT) in step, when the course keeps one.
        /// </summary>
        private static void changeAttendeeCount(IOrmLiteDbContext dbContext, string courseNumber, int change)
        {
            // The course is looked up by its number as the primary key. A missing course, or one
            // whose TEIL_AKT is null, is left unchanged.
            var course = dbContext.Connection.SingleById<KURSE>(courseNumber);
            if (course?.TEIL_AKT != null)
            {
                // The count never goes below zero: 0 with a change of -1 stays 0.
                course.TEIL_AKT = Math.Max(0, course.TEIL_AKT.Value + change);
                // Only TEIL_AKT is written, so other course columns are not overwritten with the
                // loaded values.
                dbContext.Connection.UpdateOnly(course, p => new { p.TEIL_AKT }, x => x.NR == courseNumber);
            }
        }

        #endregion

        #region OrmLiteOrderRepositoryBase

        /// <summary>
        /// Puts the current state of the booked registrations (BELEGUNG) into the orders' attendants: registration
        /// level and invoice number, and the fees as booked. A registration whose status tells no level (a reservation
        /// is booked with an empty STATUS_1, ToStatus1 has no code for it) leaves the level the order saved.
        /// </summary>
        protected override void loadExistingRegistrationData(IOrmLiteDbContext dbContext, IEnumerable<InternalOrder> orders)
        {
            // Attendants that have not been booked yet (no InternalId) are left out of both the
            // lookup and LoadCurrentFees.
            var attInfos = orders.GetAttendantInfos().Where(x => !x.Attendant.InternalId.IsNullOrEmpty()).ToList();
            // All registration ids of all orders are collected so the data comes from two queries.
            // Only positive ids are kept, each once.
            var ids = attInfos.SelectMany(x => x.Attendant.InternalId.Split('|')).Select(x => x.ToInt()).Where(x => x > 0).Distinct().ToList();
            if (ids.Count == 0)
                return;

            var belegungen = dbContext.Connection.SelectByIds<BELEGUNG>(ids);
            var belegIds = ids.Select(x => (int?)x).ToList();
            // The payment entries are grouped by registration. A registration without entries gets
            // an empty group from the lookup, not an error.
            var zahlungen = dbContext.Connection.Select<ZAHLUNG>(z => belegIds.Contains(z.BELEGID)).ToLookup(z => z.BELEGID);
            // Summaries are keyed by the id as text, matching the parts of InternalId.
            var summaries = belegungen.ToDictionary(b => b.Id.ToString(), b => MapToAttendeeSummary(b, zahlungen[b.Id].ToList()));

            foreach (var info in attInfos)
            {
                // Parts whose registration no longer exists are skipped. The rest keep their
                // InternalId order, so for "12|15" the summary of 12 decides the level and invoice
                // number.
                var own = info.Attendant.InternalId.Split('|').Where(summaries.ContainsKey).Select(x => summaries[x]).ToList();
                if (own.Count == 0)
                    continue;

                if (own.First().RegistrationLevel != RegistrationLevel.None)
                    info.Attendant.RegistrationLevel = own.First().RegistrationLevel;
                info.Attendant.InvoiceNumber = own.First().InvoiceNumber;
            }

            LoadCurrentFees(dbContext, attInfos, summaries);
        }

        /// <summary>
        /// The fees of the attendants as booked: one fee per debit entry of their registrations; an entry booked
        /// with a discount gives its original amount and the reduction (IsDiscounted).
        /// </summary>
        protected override void LoadCurrentFees(IOrmLiteDbContext dbContext, IEnumerable<AttendantInfo> attInfos, Dictionary<string, AttendeeSummary> attSummaries)
        {
            foreach (var info in attInfos)
            {
                // Only ids whose registration was found are read. An attendant with none keeps the
                // fees it had.
                var ids = info.Attendant.InternalId.Split('|').Where(attSummaries.ContainsKey).Select(x => x.ToInt()).ToList();
                if (ids.Count == 0)
                    continue;

                var details = new List<CourseFee>();
                foreach (var id in ids)
                {
                    // The discount reason comes from the summary of that registration and is
                    // passed to IsDiscounted for each of its entries.
                    var discountId = attSummaries[id.ToString()].DiscountId?.ToInt();
                    // One query per registration, debit entries only. Payments (SOLL_IST "I"),
                    // such as those for vouchers, never become fees.
                    foreach (var z in dbContext.Connection.Select<ZAHLUNG>(x => x.BELEGID == id && x.SOLL_IST == "S"))
                    {
                        IsDiscounted(dbContext, discountId, z, out var original, out var reduction);
                        details.Add(new CourseFee
                        {
                            Id = z.kursgeb_id?.ToString() ?? z.GEB_ART?.ToString(),
                            CourseId = z.KNR,
                            Description = z.TEXT,
                            Quantity = z.FAKTOR > 0 ? (int)z.FAKTOR.Value : 1,
                            RegularFee = z.EINZELPREIS > 0 ? z.EINZELPREIS : original,
                            RegularFeeTotal = original,
                            Reduction = reduction,
                            TotalFee = z.BETRAG,
                            Maturity = z.FAELLIGKEIT == Constants.MINDATE ? null : z.FAELLIGKEIT
                        });
                    }
                }

                // The fee set replaces the attendant's fees entirely, and ComputeTotal derives the
                // totals from the details.
                var fees = new AggregatedFee { Details = details };
                fees.ComputeTotal();
                info.Attendant.Fees = fees;
            }
        }

        /// <summary>
        /// The persons' registrations in the courses (BELEGUNG), counted per person, course and level.
        /// </summary>
        public override GetRegistrationStatusResponse GetRegistrationStatus(IOrmLiteDbContext dbContext, IEnumerable<GlobalId> courseIds, IEnumerable<GlobalId> personIds)
        {
            var courseNumbers = courseIds.Safe().Select(x => x.LocalId).ToList();
            var personNumbers = personIds.Safe().Select(x => (int?)x.ToInt()).ToList();
            // A null course or person list is treated as empty.
            var belegungen = dbContext.Connection.Select<BELEGUNG>(b => courseNumbers.Contains(b.KNR) && personNumbers.Contains(b.TNR));

            return new GetRegistrationStatusResponse
            {
                Date = belegungen.Max(b => b.ANM_DATUM),
                Status = belegungen
                    .GroupBy(b => new { b.KNR, b.TNR, Level = b.STATUS_1 != null ? b.STATUS_1.ToRegistrationLevel() : RegistrationLevel.WaitingList })
                    .Select(g => new RegistrationStatus
                    {
                        CourseId = State.GlobalizeCourseId(g.Key.KNR),
                        PersonId = State.GlobalizePersonId(g.Key.TNR),
                        Level = g.Key.Level,
                        Quantity = g.Count()
                    })
                    .ToList()
            };
        }

        /// <summary>
        /// The person's registrations (BELEGUNG) that no online order covers, as orders, newest first.
        /// </summary>
        protected override List<InternalOrder> GetVirtualOrders(IOrmLiteDbContext dbContext, GlobalId userAccountId, HashSet<string> excludeIds, DateTime? from, DateTime? to, int? limit)
        {
            var personNumber = userAccountId.ToInt();
            // Only the person filter runs in the database. The exclusions, the inclusive date
            // range, the ordering and the limit (1000 when none is given) are applied in memory.
            var belegungen = dbContext.Connection.Select<BELEGUNG>(b => b.TNR == personNumber)
                .Where(b => !excludeIds.Contains(b.Id.ToString()))
                .Where(b => (!from.HasValue || b.ANM_DATUM >= from) && (!to.HasValue || b.ANM_DATUM <= to))
                .OrderByDescending(b => b.ANM_DATUM)
                .Take(limit.GetValueOrDefault(1000))
                .ToList();
            if (belegungen.Count == 0)
                return new List<InternalOrder>();

            var ids = belegungen.Select(b => b.Id).ToList();
            var belegIds = ids.Select(x => (int?)x).ToList();
            // All payment entries of the chosen registrations are read in one query and handed to
            // the mapping per registration.
            var zahlungen = dbContext.Connection.Select<ZAHLUNG>(z => belegIds.Contains(z.BELEGID)).ToLookup(z => z.BELEGID);
            return belegungen.Select(b => MapToVirtualOrderWithZahlungen(b, zahlungen[b.Id].ToList())).ToList();
        }

        /// <summary>
        /// The registration whose access code (Privoria: the registration number BELEGNR) is given.
        /// </summary>
        protected override BELEGUNG LoadRegistrationByAccessCode(IOrmLiteDbContext dbContext, string accessCode)
        {
            // Returns null when no registration has this number. With several matches, the first
            // one returned is used.
            return dbContext.Connection.Select<BELEGUNG>(b => b.BELEGNR == accessCode).FirstOrDefault();
        }

        #endregion

        #region Balance, cancellation, cooperation

        /// <summary>
        /// The person's balance from the entries on its credit account (ZAHLUNG, ART "G"); null when there are none.
        /// </summary>
        private decimal? GetUserBalanceByZahlung(IOrmLiteDbContext dbContext, GlobalId userAccountId)
        {
            var personNumber = userAccountId.ToInt();
            var entries = dbContext.Connection.Select<ZAHLUNG>(z => z.TNR == personNumber && z.TYP == "T" && z.ART == "G");
            // Each amount is rounded to cents before summing, half to even: 10.005 counts as
            // 10.00, and 10.015 counts as 10.02. No entries gives null, while entries that cancel
            // out give 0.
            return entries.Count == 0 ? (decimal?)null : entries.Sum(z => Math.Round(z.BETRAG.GetValueOrDefault(), 2));
        }

        /// <summary>
        /// What stays due when the registrations are withdrawn: their debit entries that have fallen due already.
        /// </summary>
        private decimal? CalculateTotalCancellationFees(IOrmLiteDbContext dbContext, InternalOrderDetail orderDetail, List<BELEGUNG> registrations)
        {
            // A null or empty list gives null, not 0.
            if (registrations.IsNullOrEmpty())
                return null;

            var ids = registrations.Select(b => (int?)b.Id).ToList();
            var today = DateTime.Today;
            // Only debit entries with a real maturity on or before today count. Entries stored
            // with MINDATE (no maturity) and future ones do not.
            return dbContext.Connection.Select<ZAHLUNG>(z => ids.Contains(z.BELEGID) && z.SOLL_IST == "S")
                .Where(z => z.FAELLIGKEIT.HasValue && z.FAELLIGKEIT.Value != Constants.MINDATE && z.FAELLIGKEIT.Value <= today)
                .Sum(z => z.BETRAG.GetValueOrDefault());
        }

        /// <summary>
        /// Cancels count anonymous registrations of the vendor (newest first, online or not as asked) and lowers the
        /// course's attendee count.
        /// </summary>
        private void SignoutAnonymousCooperationRegistrations(IOrmLiteDbContext dbContext, string courseId, List<BELEGUNG> existingBelegs, CooperationVendor vendor, int count, bool online)
        {
            // Only the vendor's own seat-holding registrations qualify. The online flag chooses
            // between those with NURONLINE "W" and all others. The highest ids go first.
            var registrations = existingBelegs
                .Where(b => b.TNR == vendor.PersonId.Value && (online ? b.NURONLINE == "W" : b.NURONLINE != "W") && b.STATUS_1.RequiresSeat())
                .OrderByDescending(b => b.Id)
                .Take(count)
                .ToList();

            // When count exceeds the matching registrations, all of them are cancelled.
            foreach (var reg in registrations)
            {
                reg.STATUS_1 = GetCancellationStatus(false);
                reg.AUSTRITT = DateTime.Today;
                dbContext.Connection.Update(reg);
                CreateStatusEntry(dbContext, reg.KNR, reg.TNR.Value, reg.Id, "18", "Abmeldung Mehrfachanmeldung cyvivanKOOP", "", "");
            }

            // The attendee count drops once, by the number actually cancelled.
            if (registrations.Count > 0)
                changeAttendeeCount(dbContext, courseId, -registrations.Count);
        }

        /// <summary>
        /// Brings the named registrations that partners report for the master course (one registration per partner
        /// registration, FIRMABELEGID) in line: new ones are signed up under a person created from the registration's
        /// data, changed levels are written, and registrations a partner no longer reports or reports cancelled are
        /// cancelled.
        /// </summary>
        private void ProcessMasterCooperationRegistrations(IOrmLiteDbContext dbContext, string courseId, List<CooperationParticipant> cooperationParticipants, List<BELEGUNG> existingBelegs)
        {
            // Registrations reported under this system's own vendor id are ignored.
            foreach (var participant in cooperationParticipants.Where(cp => cp.VendorId.ToString() != State.VendorId))
            {
                // A registration reported as cancelled is dropped here, so below it is handled
                // like one no longer reported.
                var registrations = participant.Registrations.Safe().Where(r => r.RegistrationLevel != RegistrationLevel.Cancelled).ToList();
                // Whether the partner still has active registrations is passed twice. A vendor
                // without a person number is skipped altogether.
                var vendor = GetCooperationVendor(dbContext, participant.VendorId, participant.VendorName, registrations.Count > 0, registrations.Count > 0);
                if (vendor?.PersonId == null)
                    continue;

                // The vendor's registrations are found by FIRMA. Each is tied to a partner
                // registration through FIRMABELEGID.
                var vendorBelegs = existingBelegs.Where(b => b.FIRMA == vendor.PersonId.Value).ToList();
                foreach (var registration in registrations)
                {
                    var vendorRegistrationId = registration.RegistrationId.ToInt();
                    var existing = vendorBelegs.FirstOrDefault(b => b.FIRMABELEGID == vendorRegistrationId);
                    if (existing == null)
                    {
                        // The last name falls back to the vendor name. Email and phone are added
                        // only when not blank.
                        var person = new Person { FirstName = registration.FirstName, LastName = registration.LastName.WithDefault(vendor.VendorName), Gender = registration.Gender, ContactInformation = new List<ContactEntry>() };
                        if (!string.IsNullOrWhiteSpace(registration.Email)) person.ContactInformation.Add(new ContactEntry { Type = ContactEntryType.email, Value = registration.Email, SortIndex = 1 });
                        if (!string.IsNullOrWhiteSpace(registration.Phone)) person.ContactInformation.Add(new ContactEntry { Type = ContactEntryType.phone, Value = registration.Phone, SortIndex = 2 });
                        // The person is created first because its new id is the participant of the
                        // registration.
                        UserAccountRepository.CreatePerson(dbContext, person, null);
                        SignupMasterCooperationRegistration(dbContext, courseId, vendor, person.Id.ToInt(), vendorRegistrationId, registration.OnlineSeat, registration.RegistrationLevel);
                        // Only a level that needs a seat raises the count.
                        if (registration.RegistrationLevel.ToStatus1().RequiresSeat())
                            changeAttendeeCount(dbContext, courseId, 1);
                    }
                    else if (existing.STATUS_1 != registration.RegistrationLevel.ToStatus1())
                    {
                        existing.STATUS_1 = registration.RegistrationLevel.ToStatus1();
                        dbContext.Connection.Update(existing);
                    }
                }

                var reported = registrations.Select(r => r.RegistrationId.ToInt()).ToHashSet();
                // For example, if a partner reports 7 and 9 and registrations exist for 7, 8 and
                // 9, only 8 is cancelled. Registrations without a positive FIRMABELEGID, or that
                // hold no seat, stay as they are.
                foreach (var gone in vendorBelegs.Where(b => b.FIRMABELEGID > 0 && !reported.Contains(b.FIRMABELEGID.Value) && b.STATUS_1.RequiresSeat()))
                {
                    gone.STATUS_1 = GetCancellationStatus(false);
                    gone.AUSTRITT = DateTime.Today;
                    dbContext.Connection.Update(gone);
                    // Each cancellation lowers the course's attendee count by one.
                    changeAttendeeCount(dbContext, courseId, -1);
                }
            }
        }

        #endregion
    }
}
