/*
 * Reads and writes per-course attendance in the Privoria tables through an OrmLite context that is
 * cast to PrivoriaDbContext. UpdateAttendances works from the incoming CourseAttendances. It
 * matches each stored ANW row for the given course dates to an attendee by PNR and to a record by
 * registration id. It then maps the letter status onto ANWSTATUS and, depending on the stored
 * NSTUFE and on TUSR1 and AST reason rows, onto NSTUFE, ASTATUS and MINUTEN, and writes the row
 * back. GetAttendances builds the opposite view: course dates come from KursTermin, attendees from
 * Participant, and records from the reason table in the requested language, with some records
 * relabelled from AST.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.Logging;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    /// <summary>
    /// Repository for attendance data
    /// </summary>
    public partial class AttendanceRepository : AttendanceRepositoryBase
    {
        /// <summary>
        /// Static logger shared by every instance; UpdateAttendances uses it to record a row that
        /// fails, at Debug level.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(AttendanceRepository));

        public GlobalInfos GlobalInfos { get; set; }

        public AttendanceRepository()
        {
        }

        /// <summary>
        /// Applies updated attendance for the specified course. Usually from a apply attendance request.
        /// </summary>
        /// <param name="dbContext">Datenbank context</param>
        /// <param name="courseId">Id of the course</param>
        /// <param name="attendance">Attendance properties</param>
        public void UpdateAttendances(IOrmLiteDbContext dbContext, int courseId, CourseAttendances attendance)
        {
            /*
             * anw.ANWSTATUS = Status
             *  7 = attendee attended
             *  3 = attendee registered
             *  1 = attendee unregistered
             */
            var db = (PrivoriaDbContext)dbContext;

            // grab all courseDates from attendance
            var courseDateIds = attendance.CourseDates.Select(c => c.Id);

            //Fehlzeitengründe erfassen für diese Kurstermine
            AttendanceReason[] reasons = dbContext.Connection.Select<TUSR1>(r => Enumerable.Contains(courseDateIds, r.KEY1)).Select<TUSR1, AttendanceReason>(r =>
                  new AttendanceReason()
                  {
                      Code = r.KEY2,
                      Comment = r.HINWEIS,
                      Hours = r.HOUR,
                      Minutes = r.MINUTES
                  }).ToArray();

            //Update Eintrag muss person teilgenommen nicht nachträglich als entschuldigt geändert werden
            AttendanceReason[] presents = dbContext.Connection.Select<AST>().Where(x => x.NEUN == 2 && x.AENDERT == 1).Select<AST, AttendanceReason>(o =>
            new AttendanceReason()
            {
                Code = o.ASTATUS
            }).ToArray();

            // Collects the ASTATUS codes of AST rows with NEUN == 2 and AENDERT == 1. ANW rows
            // already holding one of these codes are left out of the query below, so the update
            // never changes them.
            List<string> presentCodes = new List<string>();
            foreach (var code in presents)
                presentCodes.Add(code.Code);

            // Loads the ANW rows whose AKTID is one of the request's course date ids, drops those
            // whose ASTATUS is a protected code (compared case-insensitively), and pairs each row
            // with its Person by BPTID. An ANW row without a matching Person is dropped by the
            // inner join.
            var dbAttendance = db.Anw.Where(a => Enumerable.Contains(courseDateIds, a.AKTID)).Where(a => !presentCodes.Contains(a.ASTATUS, StringComparer.InvariantCultureIgnoreCase)).Join(db.Person, a => a.BPTID, p => p.BPTID, (a, p) => new { ANW = a, PER = p });

            // Each row runs in its own try block, so a row that throws is logged and skipped and
            // the loop goes on with the next one.
            foreach (var a in dbAttendance)
            {
                try
                {
                    // Single throws when the request has no attendee or more than one attendee
                    // with this PNR; the catch then skips the row, and nothing is written for it.
                    var att = attendance.Attendances.Single(x => x.PersonId.LocalId == a.PER.PNR); //GUID->PNR: This is a bugfix for bogus portal data which has GUIDs in the attendance list

                    // find attendance values that apply to current attendance
                    string newStatus = att.AttendanceRecords.Single(x => x.InternalRegistrationId == a.ANW.ABELEGID).AttendanceStatus;
                    // Repeats the lookup of the line above. In both, a missing or duplicated
                    // record for this ABELEGID throws and skips the row.
                    int lateMinutes = att.AttendanceRecords.Single(x => x.InternalRegistrationId == a.ANW.ABELEGID).LateMinutes;

                    Nullable<int> dbstatus;
                    // Maps the request's letter code to ANWSTATUS: A, F and E give 7, R gives 3,
                    // and U, N or any other code, null included, gives 1. dbstatus keeps the same
                    // value so it can be used as NSTUFE below.
                    switch (newStatus)
                    {
                        case "A":
                        case "F":
                        case "E":
                            {
                                // Special cases for present, failed, excused
                                dbstatus = 7;
                                a.ANW.ANWSTATUS = 7;  // Verbleibstatus = Person hat teilgenommen
                                break;
                            }
                        case "R":
                            {
                                // Registration
                                dbstatus = 3;
                                a.ANW.ANWSTATUS = 3;  // Verbleibstatus = Person ist angemeldet
                                break;
                            }
                        case "U":
                        case "N":
                        default:
                            {
                                // no attendance
                                dbstatus = 1;
                                a.ANW.ANWSTATUS = 1;  // Verbleibstatus = Person ist abgemeldet
                                break;
                            }
                    }

                    // Starts at null and stays null when no reason row matches newStatus.
                    int? att_nstage = null;
                    // A reason is the first TUSR1 row, loaded for these course dates, whose KEY2
                    // equals the new status; when none matches, att_reasons stays null.
                    AttendanceReason att_reasons = null;
                    if (reasons.Length > 0)
                        att_reasons = (from rea in reasons where rea.Code == newStatus select rea).FirstOrDefault();
                    // First throws if the reason code has no AST row; the catch then skips the
                    // whole row, including the ANWSTATUS change made above.
                    if (att_reasons != null)
                        att_nstage = (from st in db.GetAST where st.ASTATUS == att_reasons.Code select st.NEUN).First();

                    // When the stored stage is already 7, the codes A, F and E set NSTUFE to 7 and
                    // store the code, and F also stores the late minutes. For example, "F" with 12
                    // late minutes gives NSTUFE 7, ASTATUS "F" and MINUTEN 12.
                    if (a.ANW.NSTUFE == 7)                       // person hat teilgenommen und im Verbleibstatus steht verspätung oder Entschuldigung
                    {
                        switch (newStatus)
                        {
                            case "A":
                                {
                                    // set attendance status
                                    a.ANW.NSTUFE = dbstatus;           // Teilnahmestatus = Person hat teilgenommen
                                    a.ANW.ASTATUS = newStatus;
                                    break;
                                }
                            case "F":
                                {
                                    // set attendance status
                                    a.ANW.NSTUFE = dbstatus;           // Teilnahmestatus = Person ist angemeldet
                                    a.ANW.ASTATUS = newStatus;
                                    a.ANW.MINUTEN = lateMinutes;
                                    break;
                                }
                            case "E":
                                {
                                    // set attendance status
                                    a.ANW.NSTUFE = dbstatus;           // Teilnahmestatus = Person hat teilgenommen
                                    a.ANW.ASTATUS = newStatus;        // Status = Entschuldigt
                                    break;
                                }
                            default:
                                {
                                    // A reason whose AST stage is 7 is not applied, so the row
                                    // keeps NSTUFE 7 and its old ASTATUS. Only ANWSTATUS changes,
                                    // to 1 or 3 from the switch above. For example, "U" with a
                                    // reason of stage 3 sets NSTUFE 3, ASTATUS "U" and MINUTEN.
                                    if (att_nstage != null && att_nstage != 7)           // verbleibstatus teilgenommen persoon wurde ins Archiv verschoben;
                                    {
                                        a.ANW.NSTUFE = att_nstage;       // Teilnahmestatus = Person ist angemeldet, verschoben ins Archiv nicht teilgenommen
                                        a.ANW.ASTATUS = newStatus;       // Status = reason
                                        a.ANW.MINUTEN = lateMinutes;
                                    }
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // This branch runs only when a reason row matched and supplied a stage.
                        if (att_nstage != null)           // verbleibstatus teilgenommen persoon wurde ins Archiv verschoben;
                        {
                            // When the row is not at stage 7 and no reason matched, even A, F and
                            // E change only ANWSTATUS. NSTUFE, ASTATUS and MINUTEN then keep their
                            // stored values.
                            a.ANW.NSTUFE = att_nstage;       // Teilnahmestatus = Person ist angemeldet, verschoben ins Archiv nicht teilgenommen
                            a.ANW.ASTATUS = newStatus;       // Status = reason
                            a.ANW.MINUTEN = lateMinutes;
                        }
                    }
                    // Every row that gets this far is written back through OrmLite's Update by
                    // primary key. This happens even when only ANWSTATUS changed.
                    dbContext.Connection.Update(a.ANW);
                }
                catch (Exception ex)
                {
                    // The message carries the ABELEGID, the exception message and the stack trace.
                    // The exception is not rethrown, so the caller gets no sign that a row was
                    // skipped.
                    Log.Debug($"Exception while updating attendance ({a.ANW.ABELEGID}): {ex.Message} - {ex.StackTrace}");
                }
            }
        }

        /// <summary>
        /// Retrieves the attendance info for the specified course
        /// </summary>
        /// <param name="dbContext">Database context</param>
        /// <param name="courseId">Id of the course</param>
        /// <returns>Returns a course attendance object that holds info about dates and attendance status for the respective course attendees</returns>
        public CourseAttendances GetAttendances(IOrmLiteDbContext dbContext, int courseId, CourseExportContext exportContext)
        {
            // The context must be a PrivoriaDbContext; the cast throws InvalidCastException for
            // any other context.
            var db = (PrivoriaDbContext)dbContext;

            // SingleOrDefault returns null when the course has no qualifying rows; an empty
            // result is returned then.
            var dbCourseDateAttendances = (from c in db.Kurse
                                           where c.ID == courseId
                                           join kt in db.KursTermin on c.ID equals kt.KID
                                           join anw in db.Anw on kt.ID equals anw.AKTID

                                           select new { KURSID = c.ID, KT = kt, ANW = anw } into x

                                           where x.ANW.ANWSTATUS != 13
                                           where x.ANW.ANWSTATUS != 6
                                           where x.ANW.ANWSTATUS != 9
                                           where x.ANW.ANWSTATUS != 5
                                           where x.ANW.ANWSTATUS != 10

                                           where x.KT.STUNDENKENNZ != "V"
                                           group x by new
                                           {
                                               // Because of the join, KID always equals the
                                               // requested course id, so both key parts hold that
                                               // same id and at most one group forms.
                                               // SingleOrDefault therefore yields that group or
                                               // null.
                                               ID = x.KT.KID,
                                               X = x.KURSID
                                           } into t
                                           select new
                                           {
                                               // The query keeps course dates whose STUNDENKENNZ is
                                               // not "V" and attendances whose ANWSTATUS is not 13,
                                               // 6, 9, 5 or 10. The inner attendance query repeats
                                               // the same status filter.
                                               CourseId = t.Key.X,
                                               CourseDates = (from x1 in t
                                                              group x1 by new
                                                              {
                                                                  // Grouping on the KursTermin columns gives one entry
                                                                  // per course date. Its Attendances join Person by
                                                                  // BPTID, so a registration without a Person row does
                                                                  // not appear under that date.
                                                                  KursTerminId = x1.KT.ID,
                                                                  x1.KT.KID,
                                                                  x1.KT.KTKENNZ,
                                                                  x1.KT.AENDERTAM,
                                                                  x1.KT.DATUM,
                                                                  x1.KT.DBEGINN,
                                                                  x1.KT.DDAUER,
                                                                  x1.KT.RAID,
                                                                  x1.KT.STUNDENKENNZ
                                                              }).Select(x2 => new
                                                              {
                                                                  CourseDateId = x2.Key.KursTerminId,
                                                                  x2.Key.KID,
                                                                  x2.Key.KTKENNZ,
                                                                  x2.Key.DATUM,
                                                                  x2.Key.DBEGINN,
                                                                  x2.Key.DDAUER,
                                                                  x2.Key.RAID,
                                                                  Attendances = from x3 in x2
                                                                                where x3.ANW.ANWSTATUS != 13
                                                                                where x3.ANW.ANWSTATUS != 6
                                                                                where x3.ANW.ANWSTATUS != 9
                                                                                where x3.ANW.ANWSTATUS != 5
                                                                                where x3.ANW.ANWSTATUS != 10
                                                                                join p in db.Person on x3.ANW.BPTID equals p.BPTID
                                                                                select new
                                                                                {
                                                                                    // PNR is the key used later to join these rows to
                                                                                    // Participant entries.
                                                                                    PNR = p.PNR, // personId
                                                                                    ANW = x3.ANW,
                                                                                    PersonId = p.BPTID,
                                                                                    FirstName = p.VORNAME,
                                                                                    LastName = p.NACHNAME,
                                                                                    x3.KT.DATUM,
                                                                                    x3.KT.DDAUER,
                                                                                    x3.KT.DBEGINN,
                                                                                    RoomId = x3.KT.RAID
                                                                                }
                                                              })
                                           }).SingleOrDefault();

            // With no qualifying rows, both arrays come back empty, not null.
            if (dbCourseDateAttendances == null)
                return new CourseAttendances()
                {
                    CourseDates = new cyvivan.Connect.ServiceModel.CourseDate[0],
                    Attendances = new CourseAttendee[0]
                };

            // All Participant rows are loaded and grouped by PNR. The first row of each group
            // supplies the name and id, so each person number yields one attendee.
            var lstWitness = dbContext.Connection.Select<Participant>().ToList();
            var attendees = lstWitness.GroupBy(wit => wit.PERSON.PNR).Select(a => new
            {
                PNR = a.Key,
                Info = a.First()
            });

            // select valid attendances
            var attendance = from a in dbCourseDateAttendances.CourseDates.SelectMany(d => d.Attendances)
                             where a.ANW.ANWSTATUS != 13
                             where a.ANW.ANWSTATUS != 6
                             where a.ANW.ANWSTATUS != 9
                             where a.ANW.ANWSTATUS != 5
                             where a.ANW.ANWSTATUS != 10
                             orderby a.ANW.ASTATUS
                             select a;

            // switch language
            IEnumerable<TUSR1> reasons;
            // The "en" language code reads TUSR1_EN and AST_EN and casts their rows to the base
            // types; any other value reads TUSR1 and AST. Each call loads the full table.
            IEnumerable<AST> dictionary;
            switch (exportContext.Language.ToLower())
            {
                case "en":
                    reasons = dbContext.Connection.Select<TUSR1_EN>().Select(r => (TUSR1)r);
                    dictionary = dbContext.Connection.Select<AST_EN>().Select(r => (AST)r);
                    break;
                default:
                    reasons = dbContext.Connection.Select<TUSR1>();
                    dictionary = dbContext.Connection.Select<AST>();
                    break;
            }

            // Confirmation status is decided in this order. An attendance with null KONFERFOLG
            // gives Open. Otherwise, one with ANWSTATUS other than 5 gives Completed. Otherwise,
            // no KONFERFOLG of 2 gives Completed, and then no KONFERFOLG of 8 gives Interrupted;
            // anything else is Unknown. An attendee with no attendances falls through to the All
            // check, which is true on an empty set, giving Completed.
            var result = new CourseAttendances()
            {
                CourseDates = (from d in dbCourseDateAttendances.CourseDates
                               select new cyvivan.Connect.ServiceModel.CourseDate
                               {
                                   // One course date per grouped KursTermin row. RAID feeds both
                                   // LocationId and RoomId, DDAUER the minutes and DBEGINN the
                                   // start.
                                   Id = d.CourseDateId,
                                   LocationId = (int?)d.RAID,
                                   Minutes = d.DDAUER,
                                   MinutesSpecified = true,
                                   StartDate = d.DBEGINN,
                                   StartDateSpecified = true,
                                   RoomId = d.RAID
                               }).ToArray(),
                Attendances = (from g in attendees
                               join a in attendance on g.PNR equals a.PNR into atts
                               select new CourseAttendee
                               {
                                   // Each attendee gets one record per row of the chosen reason
                                   // table. KEY1 gives the course date id, KEY2 the status, and
                                   // the description is the first BEZEICHNU from the dictionary
                                   // with that ASTATUS, or null if there is none.
                                   AttendanceRecords = (from r in reasons
                                                        select new CourseDateAttendance
                                                        {
                                                            // Registration and course date ids come from the
                                                            // attendee's first attendance whose DATUM equals the
                                                            // reason's DATUM. When no attendance has that date,
                                                            // both are 0.
                                                            AttendanceDate = r.DATUM,
                                                            AttendanceDateSpecified = true,
                                                            AttendanceStatus = r.KEY2,
                                                            AttendanceStatusDescription = (from x in dictionary where r.KEY2 == x.ASTATUS select x.BEZEICHNU).FirstOrDefault(),
                                                            CourseDateId = r.KEY1,
                                                            InternalRegistrationId = atts.Any(x => x.DATUM == r.DATUM) ? atts.First(x => x.DATUM == r.DATUM).ANW.ABELEGID : 0,
                                                            InternalCourseDateId = atts.Any(x => x.DATUM == r.DATUM) ? atts.First(x => x.DATUM == r.DATUM).ANW.AKTID : 0,
                                                            Hours = r.HOUR,
                                                            Minutes = r.MINUTES,
                                                            RequirementName = String.Empty
                                                        }).ToArray(),
                                   FirstName = g.Info.PERSON.VORNAME,
                                   LastName = g.Info.PERSON.NACHNAME,
                                   Confirmation = new AttendanceConfirmation()
                                   {
                                       ConfirmationStatus =
                                               atts.Any(a => a.ANW.KONFERFOLG == null) ? AttendanceConfirmationStatus.Open :
                                               atts.Any(a => Convert.ToInt32(a.ANW.ANWSTATUS) != 5) ? AttendanceConfirmationStatus.Completed :
                                               atts.All(a => a.ANW.KONFERFOLG != 2) ? AttendanceConfirmationStatus.Completed :
                                               atts.All(a => a.ANW.KONFERFOLG != 8) ? AttendanceConfirmationStatus.Interrupted :
                                               AttendanceConfirmationStatus.Unknown
                                   },
                                   PersonId = new GlobalId(null, null, g.Info.PERSON.PNR)
                               })

            .ToArray()
            };

            // A second pass over records with a positive InternalCourseDateId. It rereads the ANW
            // row and, when its stored ASTATUS is F, E or V, takes the code and description from
            // the AST table, whatever language was chosen above.
            foreach (var att in result.Attendances)
            {
                foreach (var rec in att.AttendanceRecords)
                {
                    if (rec.InternalCourseDateId <= 0) continue;
                    // SingleOrDefault throws if two ANW rows share this ABELEGID; a missing row
                    // skips the record.
                    var anw = db.Anw.SingleOrDefault(a => a.ABELEGID == rec.InternalRegistrationId);
                    if (anw == null) continue;
                    if (!new[] { "F", "E", "V" }.Contains(anw.ASTATUS)) continue;

                    var reasonCode = rec.AttendanceStatus;
                    // One AST query runs per qualifying record; a status code with no AST row
                    // leaves the record as it was.
                    var reason = dbContext.Connection.Select<AST>(x => x.ASTATUS == reasonCode).FirstOrDefault();
                    if (reason == null) continue;

                    rec.AttendanceStatus = reason.ASTATUS;
                    rec.AttendanceStatusDescription = reason.BEZEICHNU;
                }
            }
            return result;
        }
    }
}
