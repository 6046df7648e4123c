/*
 * Reads and upserts consent records (EINWILLIGUNG) keyed by SID, SID_TYP and TYP, with SID_DATA
 * added to the key only when SID_TYP is "Data".
 */
using ServiceStack.OrmLite;
using System;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
	public static class EinwilligungExtensions
	{
		/// <summary>
		/// Returns null when no record exists, true for STATUS 1 and false for any other status.
		/// </summary>
		public static bool? GetPolicy(this IOrmLiteDbContext dbContext, int sid, string sidTyp, string typ, string sidData = null)
		{
			EINWILLIGUNG e = null;
			if (sidTyp == "Data")
			{
				e = dbContext.Connection.Single<EINWILLIGUNG>(x => x.SID == sid && x.SID_DATA == sidData && x.SID_TYP == sidTyp && x.TYP == typ);
			} else
			{
				e = dbContext.Connection.Single<EINWILLIGUNG>(x => x.SID == sid && x.SID_TYP == sidTyp && x.TYP == typ);
			}

			if (e == null) 
				return null;

			if (e.STATUS == 1)
				return true;

			return false;
		}

		/// <summary>
		/// Updates the matching record or inserts a new one, overwriting note, status, edit time
		/// and edit kind each time and setting BEARBEITET_VON to 0. For other types, sidData is
		/// stored on insert but ignored in the lookup.
		/// </summary>
		public static void SavePolicy(this IOrmLiteDbContext dbContext, int sid, string sidTyp, string typ, byte status, string bearbeitetArt, string sidData = null, string notiz = null)
		{
			EINWILLIGUNG e = null;
			if (sidTyp == "Data")
			{
				e = dbContext.Connection.Single<EINWILLIGUNG>(x => x.SID == sid && x.SID_DATA == sidData && x.SID_TYP == sidTyp && x.TYP == typ);
			}
			else
			{
				e = dbContext.Connection.Single<EINWILLIGUNG>(x => x.SID == sid && x.SID_TYP == sidTyp && x.TYP == typ);
			}

			if (e == null)
			{
				e = new EINWILLIGUNG { SID = sid, SID_TYP = sidTyp, SID_DATA = sidData, TYP = typ };
				e.NOTIZ = notiz;
				e.STATUS = status;
				e.BEARBEITET_AM = DateTime.Now;
				e.BEARBEITET_ART = bearbeitetArt;
				e.BEARBEITET_VON = 0;

				dbContext.Connection.Insert(e);
			} else
			{
				e.NOTIZ = notiz;
				e.STATUS = status;
				e.BEARBEITET_AM = DateTime.Now;
				e.BEARBEITET_ART = bearbeitetArt;
				e.BEARBEITET_VON = 0;

				dbContext.Connection.Update(e);
			}
		}
	}
}
