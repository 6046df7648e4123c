/*
 * Builds course confirmation entries from Privoria data. Course dates are kept when their course's
 * MERKMAL_4 is not "vi", "v" or "2" (ignoring case) and their STUNDENKENNZ is not "V". They are
 * then narrowed by the filter's optional date bounds and, unless ShowAll is set, to courses whose
 * KONFIRMIERT is not "J". ANW rows of type "T" with status "Z" or "G" on those courses supply the
 * user ids that are fetched from the platform API in one call. The dates are then grouped per
 * course and handed to GenerateCourseConfirmation along with the registrations and the user
 * lookup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using cyvivan.Platform.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    /// <summary>
    /// Privoria variant of the confirmation query; it hides the base GetCategoryConfirmations with
    /// "new", so only calls through this type reach it.
    /// </summary>
    public partial class ConfirmationRepository : ConfirmationRepositoryBase
    {
        new public async Task<List<CourseConfirmation>> GetCategoryConfirmations(IOrmLiteDbContext dbContext, GlobalId globalOrgId, CourseExportContext exportCtx, ICyvivanDataApi cyvivanApi, ConfirmationQueryFilter queryFilter, bool detailed)
        {
            var db = (PrivoriaDbContext)dbContext;

            var relevantCourseDatesQry = db.KursTermin.Join(db.Kurs, kt => kt.KID, k => k.ID,
                    (kt, k) => new { KT = kt, K = k })
                .Where(x => x.K.MERKMAL_4.ToLower() != "vi" && x.K.MERKMAL_4.ToLower() != "v" && x.K.MERKMAL_4.ToLower() != "2")
                .Where(x => x.KT.STUNDENKENNZ != "V");

            if (queryFilter.From.HasValue)
                relevantCourseDatesQry = relevantCourseDatesQry.Where(x => x.KT.DATUM.Date >= queryFilter.From);
            if (queryFilter.To.HasValue)
                relevantCourseDatesQry = relevantCourseDatesQry.Where(x => x.KT.DATUM.Date <= queryFilter.To);
            if (!queryFilter.ShowAll)
                relevantCourseDatesQry = relevantCourseDatesQry.Where(x => x.K.KONFIRMIERT != "J");

            // ANW rows are joined on BELEGID to the course id, not to a course date id, so each
            // registration pairs with every selected date of its course.
            var relevantAnwQry = db.Anw.Join(relevantCourseDatesQry, anw => anw.BELEGID, kt => kt.K.ID,
                    (anw, kt) => new { ANW = anw, KT = kt.KT, K = kt.K })
                .Where(x => x.ANW.ASTATUSTYP == "T" && (x.ANW.ASTATUS == "Z" || x.ANW.ASTATUS == "G"));

            // Distinct KEY3 values are read in one awaited query and wrapped as local-only
            // GlobalIds.
            var relevantUserIds = (await relevantAnwQry.GroupBy(x => x.ANW.KEY3).Select(x => x.Key).ToListAsync())
                .Select(x => new GlobalId(null, null, x)).ToArray();

            // A null response or null Results gives an empty list, so no users are found.
            var courseUsers = (await cyvivanApi.Users(new Users { Ids = relevantUserIds },
                UserMappingOption.ForCourseConfirmation(exportCtx.ContactMedium)))?.Results ?? new List<Person>();

            // ToDictionary throws if two returned users share the same LocalId.
            var userById = courseUsers.ToDictionary(x => x.PersonId.LocalId, x => x);

            // The date query is run with ToList, and the grouping by course id KID happens in
            // memory, giving one confirmation per course.
            return relevantCourseDatesQry.ToList().GroupBy(x => x.KT.KID).Select(dates => GenerateCourseConfirmation(exportCtx, relevantAnwQry, userById, dates, dbContext)).ToList();
        }
    }
}
