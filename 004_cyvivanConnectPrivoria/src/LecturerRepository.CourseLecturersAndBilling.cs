/*
 * Serves a lecturer repository's course assignments and partial billing. GetCourseLecturers reads
 * DOZ_KURS rows for a set of courses, writes the lecturer ids into each container and loads the
 * lecturers through GetLecturerPersonByIds. HasPendingProfileChanges compares the newest
 * account-change mail with the lecturer record's edit date. PerformPartialBilling totals a
 * lecturer assignment's fees and travel for the given dates. When executed, it writes the payout,
 * its ZAHLUNG entries and the receipt stamp on the course dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public partial class LecturerRepository
    {
        /// <summary>
        /// The lecturers of the courses (DOZ_KURS); each container gets the ids of its course's lecturers.
        /// </summary>
        public List<Lecturer> GetCourseLecturers(IOrmLiteDbContext dbContext, List<CourseAttendeesContainer> courseAttendeesContainers)
        {
            var courseNumbers = courseAttendeesContainers.Safe().Select(c => c.CourseId.LocalId).ToList();
            // No courses means no query and an empty result; the containers are then left
            // untouched.
            if (courseNumbers.Count == 0)
                return new List<Lecturer>();

            // Rows without a lecturer number or with 0 are dropped, which makes the later
            // DOZENT.Value safe.
            var assignments = dbContext.Connection.Select<DOZ_KURS>(d => courseNumbers.Contains(d.KURS)).Where(d => d.DOZENT > 0).ToList();
            // The list is known non-null here because a null list would have returned above;
            // containers whose course has no assignment get an empty list.
            foreach (var container in courseAttendeesContainers)
            {
                container.LecturerIds = assignments.Where(d => d.KURS == container.CourseId.LocalId)
                    .Select(d => State.GlobalizeId(GlobalId.LecturerType, d.DOZENT.ToString())).Distinct().ToList();
            }

            // A lecturer on several courses is loaded once, since the numbers are made distinct.
            return GetLecturerPersonByIds(dbContext, assignments.Select(d => d.DOZENT.Value).Distinct().ToList());
        }

        /// <summary>
        /// The lecturers (DOZENTEN) of the numbers with their contact data; unknown numbers are skipped.
        /// </summary>
        private List<Lecturer> GetLecturerPersonByIds(IOrmLiteDbContext dbContext, List<int> dozIds)
        {
            // SelectByIds returns only existing rows, which is how unknown numbers drop out.
            return dbContext.Connection.SelectByIds<DOZENTEN>(dozIds.Distinct())
                .Select(doz => GetPersonById(dbContext, State.GlobalizeId(GlobalId.LecturerType, doz.NR.ToString()), GlobalId.Empty, doz))
                .ToList();
        }

        /// <summary>
        /// A lecturer has profile changes pending when a change request (mail lecturer_account_changed) was made after
        /// the lecturer's record (DOZENTEN) was last edited.
        /// </summary>
        private bool HasPendingProfileChanges(IOrmLiteDbContext dbContext, GlobalId userAccountId)
        {
            var lecturerNumber = userAccountId.ToInt();
            // The newest request time is taken, using ReceivedAt and falling back to DueDate for
            // mails not yet received.
            var requestedAt = dbContext.Connection.Select<SendEmail>(m => m.TemplateName == MailTemplateNames.LecturerAccountChangedTemplate && m.DataContextId == lecturerNumber)
                .Max(m => m.ReceivedAt ?? m.DueDate);
            if (requestedAt == null)
                return false;

            var editedAt = dbContext.Connection.SingleById<DOZENTEN>(lecturerNumber)?.BEARBDATUM;
            // A lecturer never edited, or not found, counts as having pending changes once a
            // request exists.
            return editedAt == null || editedAt < requestedAt;
        }

        /// <summary>
        /// Bills the dates passed in (not those cancelled): their lesson units at the assignment's unit fee, travel for
        /// each date. Executing it writes the payout (ZAHL_AUS) with its fee and travel entries (ZAHLUNG) and stamps
        /// the receipt date on the billed dates.
        /// </summary>
        private BillingResult PerformPartialBilling(IOrmLiteDbContext dbContext, BillableCourse billedCourse, bool executeBilling)
        {
            var la = CourseRepository.GetLecturerAssignments(dbContext, new List<string> { billedCourse.LecturerAssignmentId.ToString() })?.FirstOrDefault();
            // Billing cannot proceed without the assignment's fees, so a missing one throws before
            // anything is read or written.
            billedCourse.LecturerAssignment = la ?? throw new NotFoundException("Lecturer Assignment not found " + billedCourse.LecturerAssignmentId);

            // Cancelled dates earn neither units nor travel.
            var dates = billedCourse.BillableDates.Safe().Where(d => d.ExecutionState != ExecutionState.Cancelled).ToList();
            var fees = la.Fees;
            // Dates without lesson units count as 0; for example 2 and 3 units at a unit fee of 40
            // give a FeeTotal of 200.
            var units = dates.Sum(d => d.LessonUnits.GetValueOrDefault());
            var tallyRes = new BillingResult
            {
                TotalUnitCount = units,
                FeePerUnitCount = fees.LessonUnitFee,
                FeeTotal = Math.Round(units * fees.LessonUnitFee, 5),
                TravelCostTotal = Math.Round(fees.TravelDistance * fees.TravelFee * dates.Count, 5),
                ExpensesTotal = 0,
            };
            tallyRes.TotalFees = Math.Round(tallyRes.FeeTotal + tallyRes.TravelCostTotal, 5);

            // With executeBilling false the totals are only calculated; a total under one cent
            // writes nothing either.
            if (executeBilling && tallyRes.TotalFees >= 0.01)
            {
                var lecturerNumber = billedCourse.LecturerId.ToInt();
                var dozent = dbContext.Connection.SingleById<DOZENTEN>(lecturerNumber);
                var course = dbContext.Connection.SingleById<KURSE>(billedCourse.CourseId.LocalId);

                var lecturerAssignment = dbContext.Connection.SingleById<DOZ_KURS>(la.Id);
                // Each partial billing adds to the paid total, so repeated billings accumulate on
                // the assignment.
                lecturerAssignment.HONBEZAHLT = (lecturerAssignment.HONBEZAHLT ?? 0) + tallyRes.TotalFees;
                // The new note goes in front, so cutting to 3000 characters drops the oldest text
                // at the end.
                lecturerAssignment.Info = $"Teilabrechnung über das KL-Portal\r\n{lecturerAssignment.Info}".Truncate(3000);
                dbContext.Connection.Save(lecturerAssignment);

                // The payout is tied to the assignment through ZAHLNR and to the lecturer and
                // course; bank data comes from the lecturer record and the texts are cut to the
                // given lengths.
                var receipt = new ZAHL_AUS
                {
                    ID = dbContext.GetNextId<ZAHL_AUS>(),
                    ZAHLNR = billedCourse.LecturerAssignmentId,
                    PERSTYP = "D",
                    PERSNR = lecturerNumber,
                    KURS = billedCourse.CourseId.LocalId,
                    NAME_0 = $"{dozent?.NAME} {dozent?.VORNAME}".Truncate(35),
                    VERWENZW_0 = $"Honorar für Kurs {billedCourse.CourseId.LocalId}".Truncate(27),
                    VERWENZW_1 = $"{course?.KURZBEZ}".Truncate(27),
                    VERWENZW_2 = "Teilabrechnung",
                    Vwz_Sepa = $"Zahlung fuer cyvivan-Veranstaltung: {billedCourse.CourseId.LocalId}\r\n{course?.KURZBEZ}\r\n{tallyRes.TotalFees:0.00} Honorar (Teilabrechnung)".Truncate(140),
                    BETRAG = tallyRes.TotalFees,
                    Iban = dozent?.IBAN,
                    Bic = dozent?.BIC,
                    Sepa = "W",
                    GEN_DAT = DateTime.Now,
                    TYP = "H",
                    Netto = tallyRes.TotalFees,
                    bankbez = dozent?.BANKBEZ?.Truncate(30),
                };
                dbContext.Connection.Insert(receipt);

                // Books one paid entry linked to the payout through ZAHL_AUS_ID; amounts under one
                // cent are skipped, so a course without travel gets no travel entry.
                void book(string art, double amount, string text, string konto, string kostenst)
                {
                    if (amount < 0.01)
                        return;
                    dbContext.Connection.Insert(new ZAHLUNG
                    {
                        ID = dbContext.GetNextId<ZAHLUNG>(),
                        KNR = billedCourse.CourseId.LocalId,
                        TNR = lecturerNumber,
                        TYP = "D",
                        ART = art,
                        GEB_ART = (int)PaymentOption.Regular,
                        SOLL_IST = "I",
                        BELEGID = billedCourse.LecturerAssignmentId,
                        ZAHL_AUS_ID = receipt.ID,
                        DATUM = DateTime.Today,
                        UHRZEIT = DateTime.Now.ToString("HH:mm"),
                        TEXT = text,
                        BELEG = "Auszug ???",
                        BETRAG = amount.ToDecimal(),
                        KONTO = konto,
                        KOSTENST = kostenst,
                        FAELLIGKEIT = Constants.MINDATE,
                        DP = "F",
                        preiskat = -1,
                        intern = "F",
                        zahlart = "U",
                        zpf = lecturerNumber,
                    });
                }

                // The fee goes to the course's first account and cost centre, the travel cost to
                // the second.
                book("2", tallyRes.FeeTotal, "Teilabrechnung Honorar (Überweisung)", course?.FIBUKTO_1, course?.FIBUKOST_1);
                book("3", tallyRes.TravelCostTotal, "Teilabrechnung Honorar (Fk.) (Überweisung)", course?.FIBUKTO_2, course?.FIBUKOST_2);
            }

            // Dates are stamped whenever billing executes, even with a total under one cent, and
            // in receipt-only mode also for a mere calculation.
            if (executeBilling || ConfigurationManager.Settings.LecturerAccountOptions.BillingMode == BillingMode.ReceiptOnly)
            {
                var dateIds = dates.Select(d => d.Id).ToList();
                dbContext.Connection.UpdateOnly(new KURSTAGE { rechnungseingang = DateTime.Now }, onlyFields: kt => new { kt.rechnungseingang },
                    where: kt => dateIds.Contains(kt.ID));
            }

            return tallyRes;
        }
    }
}
