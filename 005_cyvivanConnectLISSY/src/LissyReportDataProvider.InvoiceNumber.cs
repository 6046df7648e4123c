using System;
using System.Data;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class LissyReportDataProvider
    {
        private const string COL_NAME_RECHNUNG_NUMMER = "NUMMER";

        /// <summary>
        /// Gives every fee row (ERTRAG2ANMELD_ID) of an invoice report an invoice number: a row
        /// that has none yet draws the next number of the range "NUMMER" and gets today as invoice
        /// date (RDATUM); the number is written into the report's column NUMMER.
        /// </summary>
        private void CreateInvoiceNumber(IOrmLiteDbContext dbContext, InternalReport report, DataTable dt)
        {
            if (dt == null || !dt.Columns.Contains(COL_NAME_E2A_ID))
                return;

            dt.GarantyColumn<string>(COL_NAME_RECHNUNG_NUMMER, false);
            dt.Columns[COL_NAME_RECHNUNG_NUMMER].ReadOnly = false;
            foreach (DataRow dr in dt.Rows)
            {
                var e2a = dbContext.Connection.SingleById<ERTRAG2ANMELD>(dr[COL_NAME_E2A_ID].ToInt());
                if (e2a == null)
                    continue;
                if (string.IsNullOrWhiteSpace(e2a.NUMMER))
                {
                    e2a.NUMMER = dbContext.GenerateNumber(Constants.NR.RECH_NUMMER, e2a.Id.ToString(), report.UseSqlTranslator ? _sqlTranslator.Translate : (Func<string, string>)null);
                    e2a.RDATUM = DateTime.Today;
                    dbContext.Connection.UpdateOnly(e2a, x => new { x.NUMMER, x.RDATUM }, x => x.Id == e2a.Id);
                }
                dr[COL_NAME_RECHNUNG_NUMMER] = e2a.NUMMER;
            }
        }
    }
}
