/*
 * Reads registrations from the ANMELDUNG table, joined to ADRESSEN through the shared participant
 * id TEILN_ID, and turns them into order and fee data. GetRegistrationStatus counts the seats per
 * course, person and level. GetVirtualOrders lists a person's registrations as orders.
 * loadExistingRegistrationData fills the attendants of stored orders with their registration level
 * and payment reference, and builds one summary per registration. It then hands those summaries to
 * LoadCurrentFees, which sums each attendant's due and paid amounts. Every join requires TEILN_ID
 * > 0, so registrations without a participant are never returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class LissyOrderRepository
    {
        /// <summary>The registration levels (with their seat counts) the persons (addresses) hold in the courses.</summary>
        public override GetRegistrationStatusResponse GetRegistrationStatus(IOrmLiteDbContext dbContext, IEnumerable<GlobalId> courseIds, IEnumerable<GlobalId> personIds)
        {
            // Ids that convert to zero or less are dropped, and duplicates are removed, so that
            // the IN lists sent to the database stay short.
            var kursIds = courseIds.Safe().Select(x => x.LocalId.ToInt()).Where(x => x > 0).Distinct().ToList();
            var adrIds = personIds.Safe().Select(x => x.LocalId.ToInt()).Where(x => x > 0).Distinct().ToList();
            // With no course or no person there is nothing to match, so the query is skipped and
            // the result is an empty list with no Date set.
            if (kursIds.Count == 0 || adrIds.Count == 0)
                return new GetRegistrationStatusResponse { Status = new List<RegistrationStatus>() };

            // A registration is returned only when its course is among the requested courses and
            // the address joined to it is among the requested persons.
            var registrations = dbContext.Connection.Select<AnmeldungPlusAdressenIdReadonly>(dbContext.Connection.From<ANMELDUNG>()
                .Join<ADRESSEN>((anm, ad) => anm.TEILN_ID == ad.TEILN_ID && anm.TEILN_ID > 0)
                .Where<ANMELDUNG>(anm => kursIds.Contains(anm.KURS_ID))
                .And<ADRESSEN>(ad => adrIds.Contains(ad.Id)));

            // Date is the newest registration date found. Each status entry is one group of
            // course, address and level, and Quantity is the number of rows in that group. For
            // example, two confirmed rows and one waiting-list row for the same person in course 5
            // give two entries, with Quantity 2 and Quantity 1.
            return new GetRegistrationStatusResponse
            {
                Date = registrations.Max(x => x.DATUM),
                Status = registrations
                    .GroupBy(x => new { x.KURS_ID, x.AdressenId, Level = x.STATUS.ToRegistrationLevel(null, false) })
                    .Select(g => new RegistrationStatus
                    {
                        CourseId = State.GlobalizeCourseId(g.Key.KURS_ID.ToString()),
                        PersonId = State.GlobalizePersonId(g.Key.AdressenId),
                        Level = g.Key.Level,
                        Quantity = g.Count(),
                    })
                    .ToList(),
            };
        }

        /// <summary>
        /// The person's registrations in LISSY (through the address's participant) that no online
        /// order holds, as one order each, newest first.
        /// </summary>
        protected override List<InternalOrder> GetVirtualOrders(IOrmLiteDbContext dbContext, GlobalId userAccountId, HashSet<string> excludeIds, DateTime? from, DateTime? to, int? limit)
        {
            // The user account's local id is used directly as the ADRESSEN id.
            var adrId = userAccountId.LocalId.ToInt();
            var query = dbContext.Connection.From<ANMELDUNG>()
                .Join<ADRESSEN>((anm, ad) => anm.TEILN_ID == ad.TEILN_ID && anm.TEILN_ID > 0)
                .Where<ADRESSEN>(ad => ad.Id == adrId);
            // The date limits are added to the SQL query. The exclusion list below is applied in
            // memory, after the rows have been loaded.
            if (from.HasValue)
                query.And<ANMELDUNG>(anm => anm.DATUM >= from);
            if (to.HasValue)
                query.And<ANMELDUNG>(anm => anm.DATUM <= to);

            // Rows whose Id, as a string, is in excludeIds are dropped before sorting and before
            // the limit is applied, so the limit (1000 when none is given) counts only the rows
            // that remain.
            return dbContext.Connection.Select<AnmeldungPlusAdressenIdReadonly>(query)
                .Where(anm => excludeIds == null || !excludeIds.Contains(anm.Id.ToString()))
                .OrderByDescending(anm => anm.DATUM)
                .Take(limit.GetValueOrDefault(1000))
                .Select(anm => MapToVirtualOrder(dbContext, anm))
                .ToList();
        }

        /// <summary>
        /// The fees of the attendants as the registrations now stand: the due total (SOLL), the
        /// amount paid (IST) and the rest of their registrations.
        /// </summary>
        protected override void LoadCurrentFees(IOrmLiteDbContext dbContext, IEnumerable<AttendantInfo> attInfos, Dictionary<string, AttendeeSummary> attSummaries)
        {
            // Only the registrations named by the summaries are loaded. If there are none, no
            // query is sent, and every attendant is skipped below.
            var ids = attSummaries.Values.Select(x => x.InternalId).Distinct().ToList();
            var registrations = ids.Count == 0 ? new Dictionary<int, ANMELDUNG>() : dbContext.Connection.SelectByIds<ANMELDUNG>(ids).ToDictionary(x => x.Id);
            foreach (var attInfo in attInfos)
            {
                // An attendant's registrations are those of its Beleg ids that appear among the
                // loaded rows. Ids not found are ignored.
                var regs = attInfo.Attendant.GetBelegIds().Select(x => x.ToInt()).Where(registrations.ContainsKey).Select(x => registrations[x]).ToList();
                // An attendant with no matching registration keeps its existing Fees unchanged.
                if (regs.Count == 0)
                    continue;
                // A missing Fees object is created and stored on the attendant before it is
                // filled.
                var fees = attInfo.Attendant.Fees ?? (attInfo.Attendant.Fees = new AggregatedFee());
                // Null SOLL and IST amounts count as 0. For example, two registrations with SOLL
                // 120 and 80 and IST 120 and null give TotalFee 200 and AmountPaid 120.
                fees.TotalFee = regs.Sum(x => x.SOLL.GetValueOrDefault());
                fees.AmountPaid = regs.Sum(x => x.IST.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Completes the attendants of stored orders with their LISSY registrations: the current
        /// level and the payment reference (Kassenzeichen); then their current fees.
        /// </summary>
        protected override void loadExistingRegistrationData(IOrmLiteDbContext dbContext, IEnumerable<InternalOrder> orders)
        {
            // Only attendants that carry an InternalId are included, and each is wrapped together
            // with its order detail.
            var attInfos = orders.GetOrderDetailInfos()
                .Where(x => x.OrderDetail.Attendants.NotNullOrEmpty())
                .SelectMany(odInfo => odInfo.OrderDetail.Attendants.Where(a => !string.IsNullOrEmpty(a.InternalId)).Select(a => new AttendantInfo(odInfo, a)))
                .ToList();
            // If no attendant has a positive Beleg id, the method returns early and
            // LoadCurrentFees is not called.
            var ids = attInfos.SelectMany(x => x.Attendant.GetBelegIds()).Select(x => x.ToInt()).Where(x => x > 0).Distinct().ToList();
            if (ids.Count == 0)
                return;

            // The join to ADRESSEN can return one row per matching address for the same
            // registration. Grouping by Id and keeping the first row leaves exactly one row per
            // registration, which ToDictionary needs because it rejects duplicate keys.
            var registrations = dbContext.Connection.Select<AnmeldungPlusAdressenIdReadonly>(dbContext.Connection.From<ANMELDUNG>()
                    .Join<ADRESSEN>((anm, ad) => anm.TEILN_ID == ad.TEILN_ID && anm.TEILN_ID > 0)
                    .Where<ANMELDUNG>(anm => ids.Contains(anm.Id)))
                .GroupBy(x => x.Id).Select(x => x.First())
                .ToDictionary(x => x.Id);

            // The summaries are keyed by registration id as a string. A registration shared by
            // several attendants is stored once, with the last write kept.
            var summaries = new Dictionary<string, AttendeeSummary>();
            foreach (var attInfo in attInfos)
            {
                var regs = attInfo.Attendant.GetBelegIds().Select(x => x.ToInt()).Where(registrations.ContainsKey).Select(x => registrations[x]).ToList();
                if (regs.Count == 0)
                    continue;
                // The level and the payment reference come from the attendant's first matching
                // registration, in the order of its Beleg ids.
                attInfo.Attendant.RegistrationLevel = regs[0].STATUS.ToRegistrationLevel(attInfo.OrderDetail, false);
                attInfo.Attendant.InvoiceNumber = regs[0].KASSENZEICHEN;
                foreach (var reg in regs)
                    summaries[reg.Id.ToString()] = MapToAttendeeSummary(reg);
            }
            // This runs after all summaries are built, because LoadCurrentFees reads the
            // registration ids it needs from those summaries.
            LoadCurrentFees(dbContext, attInfos, summaries);
        }
    }
}
