using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceInterface;
using ServiceStack.OrmLite;

namespace cyvivan.Connect.LISSY
{
  /// <summary>
  /// Zuordnung/Aufhebung von Räumen und Kursen.
  /// </summary>
  public static class Raum2KursExtensions
  {
    /// <summary>
    /// Ermittelt alle per RAUM2KURSE zugeordneten Räume zum übergebenem Kurs.
    /// </summary>
    /// <param name="db">Datenbank-Kontext.</param>
    /// <param name="courseId">Kurs-ID</param>
    /// <returns>TEILN-ID</returns>
    public static List<string> GetAssignedRoomIds(this IOrmLiteDbContext db, int courseId)
    {
      // Only rows with STATUS "Zugeordnet" count; rows set to "Zuordnung aufgehoben" by RemoveRoom
      // stay in the table but are skipped here.
      var raeume = db.Connection
                          .From<RAUM2KURS>()
                          .Where(r2k => (r2k.KURS_ID == courseId) && (r2k.STATUS == "Zugeordnet"))
                          .Select(x => x.VERRAUM_ID);

      // Room ids are returned as strings; an empty list means the course has no active room
      // assignment.
      return db.Connection.Select(raeume)
                              .Select(x => x.VERRAUM_ID.ToString())
                              .ToList();
    }


    /// <summary>
    /// Führt eine Raum-Zuordnung aus, wobei ein bereits vorhandener Eintrag in RAUM2KURSE bei Bedarf aktiviert wird, ansonsten ein neuer angelegt wird.
    /// Ggf. Kurstermine an der Raumzuordnung beteiligen
    /// </summary>
    /// <param name="db">Datenbank-Kontext.</param>
    /// <param name="courseId">TEILN-ID</param>
    /// <param name="roomId">TEILN-ID</param>
    /// <param name="main">true, falls der Raum der Hauptraum ist</param>
    /// <param name="assignCourseDates">Kurstermine am Kurs beteiligen</param>
    /// <returns>Die Raum-Zuordnung.</returns>
    public static RAUM2KURS AssignRoom(this IOrmLiteDbContext db, int courseId, int roomId, bool main, bool assignCourseDates = false)
    {
      RAUM2KURS raumzuordnung;

      // A course and room pair is looked up regardless of STATUS, so a removed assignment is
      // reactivated instead of duplicated.
      raumzuordnung = db.Connection.Single<RAUM2KURS>(r => (r.KURS_ID == courseId) && (r.VERRAUM_ID == roomId));

      if (raumzuordnung == null)
      {
        // Id comes from db.GetNextId rather than from the database.
        raumzuordnung = new RAUM2KURS
        {
          Id = db.GetNextId(1),
          KURS_ID = courseId,
          VERRAUM_ID = roomId,
          DATUM = DateTime.Now,
          STATUS = "Zugeordnet",
          HAUPT = main.ToJN(),
          FELD19 = "N",
          FELD20 = "N",
          ROWID = Guid.NewGuid()
        };

        db.Connection.Insert(raumzuordnung);
      }
      else
      {
        // Reactivation sets HAUPT from the main parameter, as for a newly created row.
        raumzuordnung.DATUM = DateTime.Now;
        raumzuordnung.STATUS = "Zugeordnet";
        raumzuordnung.HAUPT = main.ToJN();

        db.Connection.Update(raumzuordnung);
      }

      if (assignCourseDates)
      {
        // Links every course date of the course to the room. Nothing checks for existing
        // obj2termin rows, so calling this twice for the same pair inserts the links twice.
        db.Connection.ExecuteNonQuery("insert into obj2termin (TID,SID,ROWID,INTERNAL) select t.id, @VenueId, NEWID(),0 from TERMINE t where t.SID = @CourseId", new { VenueId = roomId, CourseId = courseId });
      }

      return raumzuordnung;
    }


    /// <summary>
    /// Hebt eine Raumzuordnung auf, setzt ggf. einen neuen Hauptraum.
    /// </summary>
    /// <param name="db">Datenbank-Kontext.</param>
    /// <param name="courseId">Kurs-ID</param>
    /// <param name="roomId">TEILN-ID des Raumes</param>
    public static void RemoveRoom(this IOrmLiteDbContext db, int courseId, int roomId)
    {
      // All assignments of the course are loaded, including already removed ones; the main room
      // search below only picks an assigned row.
      var raumzuordnungen = db.Connection.Select<RAUM2KURS>(r => r.KURS_ID == courseId);

      // Aufhebung der Raum-Zuordnung
      var raumzuordnung = raumzuordnungen.FirstOrDefault(x => x.VERRAUM_ID == roomId);

      if (raumzuordnung != null)
      {
        raumzuordnung.STATUS = "Zuordnung aufgehoben";
        raumzuordnung.DATUM = DateTime.Now;
        // Clearing HAUPT on the in-memory object also affects the list below, which is what
        // triggers choosing a new main room when the removed room was main.
        raumzuordnung.HAUPT = "N";

        db.Connection.Update(raumzuordnung);
      }

      // neuen Hauptraum ermitteln, falls der Hauptraum entfernt wurde
      if (!raumzuordnungen.Any(x => x.HAUPT == "J"))
      {
        // Takes the first other assigned row in query order; if the course has no other assigned
        // room, no main room remains.
        raumzuordnung = raumzuordnungen.FirstOrDefault(x => x.VERRAUM_ID != roomId && x.STATUS == "Zugeordnet");

        if (raumzuordnung != null)
        {
          raumzuordnung.HAUPT = "J";

          db.Connection.Update(raumzuordnung);
        }
      }
    }
  }
}
