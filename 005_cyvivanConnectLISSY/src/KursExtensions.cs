/*
 * Recounts course and course-variation attendance counters from ANMELDUNG by status ('Angemeldet',
 * 'Warteliste', 'Interessentenliste'). It also maps variation names and groups between internal
 * names and LISSY labels. The counters are recomputed from scratch, not adjusted incrementally, so
 * calling them repeatedly gives the same result.
 */
#region Using Directives

using System;
using System.Data;
using ServiceStack;
using ServiceStack.OrmLite;

using cyvivan.Connect.ServiceInterface;
using System.Linq;
using ServiceStack.Text;

#endregion

namespace cyvivan.Connect.LISSY
{
    public static class KursExtensions
    {
        /// <summary>
        /// Runs three count queries, sets the three counters on the passed kurs object, then writes
        /// them back.
        /// </summary>
        public static void RefreshAttendanceCounters(this IDbConnection db, KURS kurs)
        {
            var args = new { Id = kurs.Id };

            kurs.TN_IST = db.SqlScalar<short>(@"select count(*) from anmeldung where status='Angemeldet' and kurs_id=@Id", args);
            kurs.TN_WL = db.SqlScalar<short>(@"select count(*) from anmeldung where status='Warteliste' and kurs_id=@Id", args);
            kurs.TN_INTERESSENT = db.SqlScalar<short>(@"select count(*) from anmeldung where status='Interessentenliste' and kurs_id=@Id", args);
            // onlyFields limits the UPDATE to the three counters, so other possibly stale fields
            // of kurs are not written.
            db.UpdateOnly(
                kurs,
                onlyFields: k => new
                {
                    k.TN_IST,
                    k.TN_WL,
                    k.TN_INTERESSENT
                },
                where: x => x.Id == kurs.Id);
        }

        /// <summary>
        /// Each KURS_VARIANTE row of the course is counted by matching KURS_ID, KURS_VARIANTE_TYP
        /// and KURS_VARIANTE_NAME. A variation with no matching registrations gets 0, and
        /// registrations that match no variation are counted nowhere.
        /// </summary>
        public static void RefreshVariationAttendanceCounters(this IDbConnection db, int kursId)
        {
            if (kursId <= 0) throw new ArgumentOutOfRangeException(nameof(kursId), "KursId must be greather than 0.");

            var args = new { kid = kursId };

            //update TN_IST
            db.ExecuteNonQuery(@"update KURS_VARIANTE 
set TN_IST = (select count(*) from ANMELDUNG anm where anm.[STATUS]='Angemeldet' and anm.KURS_ID=KURS_VARIANTE.KURS_ID and anm.KURS_VARIANTE_TYP=KURS_VARIANTE.TYP and anm.KURS_VARIANTE_NAME = KURS_VARIANTE.NAME)
where KURS_VARIANTE.KURS_ID = @kid",
                args);

            //update TN_WL
            db.ExecuteNonQuery(@"update KURS_VARIANTE 
set TN_WL = (select count(*) from ANMELDUNG anm where anm.[STATUS]='Warteliste' and anm.KURS_ID=KURS_VARIANTE.KURS_ID and anm.KURS_VARIANTE_TYP=KURS_VARIANTE.TYP and anm.KURS_VARIANTE_NAME = KURS_VARIANTE.NAME)
where KURS_VARIANTE.KURS_ID = @kid",
                args);

            //update TN_INTERESSENT
            db.ExecuteNonQuery(@"update KURS_VARIANTE 
set TN_INTERESSENT = (select count(*) from ANMELDUNG anm where anm.[STATUS]='Interessentenliste' and anm.KURS_ID=KURS_VARIANTE.KURS_ID and anm.KURS_VARIANTE_TYP=KURS_VARIANTE.TYP and anm.KURS_VARIANTE_NAME = KURS_VARIANTE.NAME)
where KURS_VARIANTE.KURS_ID = @kid",
                args);
        }

        /// <summary>
        /// Matching is case-insensitive, so "ONLINE" returns "Online". Null, blank and unknown
        /// names are returned unchanged.
        /// </summary>
        public static string MapVariationNameToLISSY(this string internalName)
        {
            if (string.IsNullOrWhiteSpace(internalName))
                return internalName;

            if (internalName.EqualsIgnoreCase("offline"))
                return "Präsenz";
            if (internalName.EqualsIgnoreCase("online"))
                return "Online";
            if (internalName.EqualsIgnoreCase("parent"))
                return "Elternteil";
            if (internalName.EqualsIgnoreCase("child"))
                return "Kind";

            return internalName;
        }

        /// <summary>
        /// Unmatched group names are returned unchanged.
        /// </summary>
        public static string MapVariationGroupToLISSY(this string groupName)
        {
            if (groupName.EqualsIgnoreCase("attendanceMode"))
                return "Anwesenheits-Art";
            if (groupName.EqualsIgnoreCase("parentChildMode"))
                return "Eltern-Kind";

            return groupName;
        }

        /// <summary>
        /// Only "Präsenz" and "Online" are mapped back; "Elternteil" and "Kind" come back
        /// unchanged, not as "parent" and "child".
        /// </summary>
        public static string MapLISSYToVariationName(this string lissyName)
        {
            if (string.IsNullOrWhiteSpace(lissyName))
                return lissyName;

            if (lissyName.EqualsIgnoreCase("Präsenz"))
                return "offline";
            if (lissyName.EqualsIgnoreCase("Online"))
                return "online";

            return lissyName;
        }
    }
}
