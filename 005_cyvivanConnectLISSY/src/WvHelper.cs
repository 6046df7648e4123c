using System;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;

// ReSharper disable once CheckNamespace
namespace cyvivan.Connect.LISSY {
  /// <summary>
  /// Writes LISSY follow-up notices (WV rows) to a group or to one user, and reads a course's
  /// FBLEITER and that user's mail address. Both WV writers carry Obsolete with error set to true,
  /// so any call to them fails to compile.
  /// </summary>
  public static class WvHelper {
    [Obsolete(@"LISSY v20.1.1 drops WV table...", error:true)]
    public static void SendWvInfoGroup(this IOrmLiteDbContext db, string message, string subject, int mskId = 0, int objectId = 0, DateTime? dueDate = null) {
      if (db == null) throw new ArgumentNullException(nameof(db));
      // The id comes from GetMaxValue over WV.WV_ID. The sender is the LOG user 'item', and a
      // missing user throws.
      int id = db.GetMaxValue("WV", "WV_ID");
      var group = db.Connection.Single<BGRP>(x => x.BGRP_BEZ == "Systeminfo");
      var user = db.Connection.Single<LOG>(x => x.LOG_NAME == "item");
      if (user == null) throw new InvalidOperationException($@"Benutzer ITEM konnte nicht in Datenbank gefunden werden!");

      // The 'Systeminfo' group is created with a fresh id on first use, so later calls find and
      // reuse it.
      if (group == null) {
        group = new BGRP { Id = db.GetNextId(), BGRP_BEZ = "Systeminfo", ROWID = Guid.NewGuid() };
        db.Connection.Insert(group);
      }
      // Addressed to the group, with WV_BEN_AN 0 and WV_GRP_AN set to the group id. The date falls
      // back to now when dueDate has no real value, and the subject goes through Truncate(200).
      var notify = new WV {
        Id = id,
        WV_DATUM = dueDate.HasRealValue() ? dueDate.Value : DateTime.Now,
        WV_BETREFF = subject.Truncate(200),
        WV_TEXT = message, WV_BEN_VON = user.Id,
        WV_BEN_AN = 0, // send to group
        WV_GRP_AN = group.Id, // send to group
        ROWID = Guid.NewGuid(),
        WV_BEST = "N",
        WV_ERL = "N",
        MSK_ID = mskId,
        WV_OBJEKT = objectId
      };
      db.Connection.Insert(notify);
    }

    [Obsolete(@"LISSY v20.1.1 drops WV table...", error: true)]
    public static void SendWvInfoPerson(this IOrmLiteDbContext db, string message, string subject, string logNameRecipient, string logNameSender, int mskId = 0, int objectId = 0, DateTime? dueDate = null) {
      if (db == null) throw new ArgumentNullException(nameof(db));
      if (string.IsNullOrEmpty(logNameRecipient)) throw new ArgumentNullException(nameof(logNameRecipient));
      if (string.IsNullOrEmpty(logNameSender)) throw new ArgumentNullException(nameof(logNameSender));

      int id = db.GetMaxValue("WV", "WV_ID");
      // Recipient and sender are looked up by LOG_NAME. A missing sender throws
      // InvalidOperationException, while a missing recipient throws ArgumentNullException with the
      // name in its message.
      var person = db.Connection.Single<LOG>(x => x.LOG_NAME == logNameRecipient);
      var sender = db.Connection.Single<LOG>(x => x.LOG_NAME == logNameSender);
      if (sender == null) throw new InvalidOperationException($@"Benutzer {logNameSender} konnte nicht in Datenbank gefunden werden!");
      if (person == null) throw new ArgumentNullException($"recipientPerson not found. ({logNameRecipient})");
      // Addressed to one user, with WV_GRP_AN 0 and WV_BEN_AN set to the recipient's id.
      var notify = new WV {
        Id = id,
        WV_DATUM = dueDate.HasRealValue() ? dueDate.Value : DateTime.Now,
        WV_BETREFF = subject.Truncate(200),
        WV_TEXT = message,
        WV_BEN_VON = sender.Id,
        WV_BEN_AN = person.Id,
        WV_GRP_AN = 0,
        ROWID = Guid.NewGuid(),
        WV_BEST = "N",
        WV_ERL = "N",
        MSK_ID = mskId,
        WV_OBJEKT = objectId
      };
      db.Connection.Insert(notify);
    }

    public static string GetFbLeiter(this IOrmLiteDbContext db, int courseId) {
      // Returns null both when no course has that id and when its FBLEITER is null.
      return db.Connection.SingleById<KURS>(courseId)?.FBLEITER;
     }
    public static string GetFbLeiterMail(this IOrmLiteDbContext db, string fbLeiter) {
      // Returns the Mail of the LOG user whose LOG_NAME equals the given name, or null if there is
      // no such user.
      return db.Connection.Single<LOG>(l => l.LOG_NAME == fbLeiter)?.Mail;
    }
  }
}
