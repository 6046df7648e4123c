using ServiceStack;
using ServiceStack.OrmLite;
using System;
using System.Linq;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY {
  public static class DozentenExtensions {
    /// <summary>
    /// Return ADRESSEN given ADRESSEN.ID or Dozend_ID or Teiln_ID or Firma_ID (which returns Firma_Id, which is just the ADRESSEN.Id... should be useful in some places)
    /// </summary>
    /// <param name="dbContext"></param>
    /// <param name="sid"></param>
    /// <param name="checkAll"></param>
    /// <returns></returns>
    public static ADRESSEN GetAdressById(this IOrmLiteDbContext dbContext, int sid, bool checkAll = false) {
      // Without checkAll only address and lecturer ids are matched; an id found in several columns
      // can match several rows.
      return checkAll
        ? dbContext.Connection.Single<ADRESSEN>(x => x.Id == sid || x.DOZENT_ID == sid || x.TEILN_ID == sid || x.FIRMA_ID == sid)
        : dbContext.Connection.Single<ADRESSEN>(x => x.Id == sid || x.DOZENT_ID == sid);
    }

    /// <summary>
    /// Given an ADRESSEN.ID, return the lecturer ADRESSEN.Dozent_Id
    /// </summary>
    /// <param name="dbContext"></param>
    /// <param name="adrId"></param>
    /// <returns></returns>
    public static int GetLecturerId(this IOrmLiteDbContext dbContext, int adrId) {
      // Reads only DOZENT_ID; returns 0 when the address does not exist or has no lecturer.
      var adrLec = dbContext.Connection.Single<ADRESSEN>(
        dbContext.Connection
        .From<ADRESSEN>()
        .Select(x => x.DOZENT_ID)
        .Where(x => x.Id == adrId)
        .Limit(1));
      return adrLec?.DOZENT_ID ?? 0;
    }
  }
}
