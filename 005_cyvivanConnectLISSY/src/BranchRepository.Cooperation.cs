/*
 * Serves the local side of the cooperation exchange. GetLastCooperationImportDate reports when
 * partner registrations were last imported, and GetExportCoopRegistrations collects each
 * cooperation course's local registrations whose current level has not been recorded yet.
 * CooperationCourseAttendee rows serve as the record of what is known, matched by registration id
 * and level. Registrations imported from partners (QUELLE "cyvivanKOOP") are excluded, so they are
 * never sent back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class BranchRepository
    {
        /// <summary>The oldest registration import of the cooperation courses; null when none has been imported.</summary>
        public DateTime? GetLastCooperationImportDate(IOrmLiteDbContext dbContext)
        {
            // Courses never imported are ignored. For example, imports at 10:00 and 12:00 give
            // 10:00; with none, DefaultIfEmpty yields one null, so Min returns null instead of
            // throwing.
            return dbContext.Connection.Select<CooperationCourse>()
                .Where(x => x.LastRegistrationImportAt.HasValue)
                .Select(x => x.LastRegistrationImportAt)
                .DefaultIfEmpty()
                .Min();
        }

        /// <summary>
        /// The local registrations of the cooperation courses that the portal does not know yet
        /// (not in ITEM_V2G_ATTS, or with another level there), per course; registrations taken
        /// over from partners (source cyvivanKOOP) are left out.
        /// </summary>
        public List<CooperationParticipant> GetExportCoopRegistrations(IOrmLiteDbContext dbContext)
        {
            var result = new List<CooperationParticipant>();
            foreach (var coop in dbContext.Connection.Select<CooperationCourse>())
            {
                var kursId = coop.CourseId.ToInt();
                // A null QUELLE is tested on its own because the SQL comparison != never matches
                // NULL.
                var registrations = dbContext.LoadExistingRegistrations(kursId, q => q.And<ANMELDUNG>(anm => anm.QUELLE == null || anm.QUELLE != "cyvivanKOOP"));
                // The links of the course, grouped by registration id; one registration can have
                // several links.
                var known = dbContext.Connection.Select<CooperationCourseAttendee>(x => x.CourseId == coop.CourseId).ToLookup(x => x.RegistrationId);
                // A registration counts as changed when none of its links holds its current level,
                // e.g. a new registration, or one whose status moved since it was last linked.
                var changed = registrations
                    .Where(anm => !known[anm.Id].Any(k => k.RegistrationLevel == anm.STATUS.ToRegistrationLevel(null, false)))
                    .ToList();
                // A course with nothing changed adds no entry at all, not even its count.
                if (changed.Count == 0)
                    continue;

                // The addresses are loaded in one query, and only for the changed registrations.
                var adressen = dbContext.Connection.SelectByIds<ADRESSEN>(changed.Select(x => x.AdressenId).Distinct().ToList()).ToDictionary(x => x.Id);
                // RegistrationCount counts every "Angemeldet" registration of the course, not only
                // the changed ones.
                result.Add(new CooperationParticipant
                {
                    VendorId = State.VendorId.ToLong(),
                    CourseId = State.GlobalizeCourseId(coop.CourseId),
                    MasterVendorId = coop.MasterVendorId,
                    MasterCourseId = GlobalId.Parse(coop.MasterCourseId),
                    RegistrationCount = registrations.Count(x => x.STATUS == "Angemeldet"),
                    ModifiedDate = DateTime.Now,
                    Registrations = changed.Select(anm =>
                    {
                        // A missing address leaves the person fields of the entry null.
                        adressen.TryGetValue(anm.AdressenId, out var adr);
                        return new CooperationRegistration
                        {
                            PersonId = State.GlobalizePersonId(anm.AdressenId),
                            RegistrationId = new GlobalId(State.VendorId, GlobalId.InternalRegistrationsType, anm.Id),
                            RegistrationLevel = anm.STATUS.ToRegistrationLevel(null, false),
                            FirstName = adr?.VORNAME,
                            LastName = adr?.NAME,
                            Email = adr?.EMAIL,
                            Phone = adr?.TELEFON,
                            Gender = adr?.GESCHLECHT,
                        };
                    }).ToList(),
                });
            }
            return result;
        }
    }
}
