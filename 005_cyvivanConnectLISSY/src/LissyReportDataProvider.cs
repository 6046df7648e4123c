/*
 * Supplies report data for LISSY reports on top of ReportDataProviderBase. It decodes byte-array
 * columns to text after the base query runs, then fills mandate references and invoice numbers in
 * the "LISSY" table. It also builds WHERE clauses for each mail context type and for
 * lecturer/course scopes. Filters defined on the report are preferred. When the report has none,
 * hardcoded table.column conditions with numbered dialect parameters are used instead.
 */
using ServiceStack;
using ServiceStack.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class LissyReportDataProvider : ReportDataProviderBase
    {
        /// <summary>
        /// Column names looked up in the result tables and in report filter definitions;
        /// filter-name lookups compare them case-insensitively.
        /// </summary>
        private const string
            COL_NAME_MANDAT_REFERENZ = "MANDAT_REFERENZ",
            COL_NAME_BANKKONTEN_ID = "BANKKONTEN_ID",
            COL_NAME_ANMELD_ID = "ANMELD_ID",
            COL_NAME_DOZENT_ID = "DOZENT_ID",
            COL_NAME_KURS_ID = "KURS_ID",
            COL_NAME_EMPFAENGER_ID = "EMPFAENGER_ID",
            COLNAME_DEBITOR_NUMMER = "DEBITOR_NUMMER";
        public const string COLNAME_ADRESSEN_ROWID = "ADR_ROWID";
        private const string COL_NAME_E2A_ID = "ERTRAG2ANMELD_ID";
        private readonly ISqlTranslator _sqlTranslator;
        private static readonly ILog s_log = LogManager.GetLogger(typeof(LissyReportDataProvider));
        /// <summary>
        /// The optional dialect helper goes to the base class; the inherited _sqlDialectHelper
        /// supplies ParamPrefix and Escape for every SQL fragment built below.
        /// </summary>
        public LissyReportDataProvider(IConfigurationManager configurationManager, IDataProvider dataProvider, ISqlTranslator sqlTranslator, ISqlDialectHelper sqlDialectHelper = null) : base(configurationManager, sqlDialectHelper, dataProvider)
        {
            _sqlTranslator = sqlTranslator;
        }
        /// <summary>
        /// Post-processes the base query result; a null DataSet from the base is returned
        /// unchanged.
        /// </summary>
        protected override DataSet CollectData(IOrmLiteDbContext dbContext, InternalReport report, WhereClauseInfo whereClauseInfo)
        {
            var dataSet = base.CollectData(dbContext, report, whereClauseInfo);
            if (dataSet != null)
            {
                DataTable dt;
                int tableCount = dataSet.Tables.Count;
                // Byte columns in every table are converted first, so the "LISSY" table already
                // holds text columns before the mandate and invoice steps write to it.
                for (int i = 0; i < tableCount; i++)
                {
                    dt = dataSet.Tables[i];
                    ConvertByteColumns(dt);
                }
                // Mandate references are added only when the "LISSY" table carries BANKKONTEN_ID,
                // because each row's reference is looked up by that account id.
                if (report.IsSepaMandate && dataSet.Tables["LISSY"].Columns.Contains(COL_NAME_BANKKONTEN_ID))
                    AddSepaMandateReferenceId(dbContext, dataSet.Tables["LISSY"], report.IsOneOffSepaMandate);
                if (report.IsInvoice())
                    CreateInvoiceNumber(dbContext, report, dataSet.Tables["LISSY"]);
            }

            return dataSet;
        }
        protected override void PostProcessReportResult(InternalReport report, ReportData result)
        {
            // Exposes the report name to the layout under the variable name "Ueberschrift".
            result.ReportVariables.Add(new KeyValuePair<string, string>("Ueberschrift", report.Name));
        }
        /// <summary>
        /// Only a filter named KURS_ID, in any letter case, is handled here and mapped to
        /// KURS.KURS_ID; returning false reports the filter as not handled.
        /// </summary>
        protected override bool AddFallbackFilterGeneral(WhereClauseSqlBuilder whereClauseBuilder, ReportFilter filter)
        {
            if (COL_NAME_KURS_ID.EqualsIgnoreCase(filter.Name))
            {
                whereClauseBuilder.AddFilter(filter, "KURS.KURS_ID");
                return true;
            }
            return false;
        }
        protected override void AddFallbackCourseIdFilter(WhereClauseSqlBuilder whereClauseBuilder, string courseId) =>
            whereClauseBuilder.AddSql(new ReportFilter() { Name = "Kurs-Id", Operator = ReportFilterOperator.equals, Value = courseId }, $" and KURSE.KURS_ID = {_sqlDialectHelper.ParamPrefix}0", courseId.ToInt());
        /// <summary>
        /// Chooses the filter set by the runtime type of the mail context; the first matching
        /// branch builds and returns the clause. Each branch first tries report filters by name and
        /// appends fixed SQL only where a required filter is missing.
        /// </summary>
        protected override WhereClauseInfo PrepareWhereClauseDataContext(InternalReport report, IMailContext dataContext)
        {
            var builder = CreateWhereBuilder();
            if (dataContext is InternalRegistrationContext registrationContext)
            {
                // When the report has no ANMELD_ID filter, the registration is restricted directly
                // on ANMELDUNG.ANMELD_ID.
                if (!builder.TryAddMatchingFilterByName(report, COL_NAME_ANMELD_ID, registrationContext.InternalId.ToInt()))
                {
                    s_log.DebugFormat("Could not find report filter '{0}'. Falling back to: '{1}'.", COL_NAME_ANMELD_ID, "ANMELDUNG.ANMELD_ID");
                    builder.AddSql(new ReportFilter() { Name = "Anmeld-Id", Operator = ReportFilterOperator.equals, Value = registrationContext.InternalId }, $" and ANMELDUNG.ANMELD_ID = {_sqlDialectHelper.ParamPrefix}0 ", registrationContext.InternalId.ToInt());
                }
                // The same registration id is also registered under three parameter names, so
                // report SQL may refer to any of ANMELD_ID, ANM_ID or ANMID.
                builder.AddParam(COL_NAME_ANMELD_ID, registrationContext.InternalId);
                builder.AddParam("ANM_ID", registrationContext.InternalId);
                builder.AddParam("ANMID", registrationContext.InternalId);
                // Course, TAN and order filters are optional: a report without them simply gets no
                // extra condition.
                builder.TryAddMatchingFilterByName(report, COL_NAME_KURS_ID, registrationContext.OrderDetail.CourseId.ToInt());
                builder.TryAddMatchingFilterByName(report, "TAN", registrationContext.Order.Tan);
                builder.TryAddMatchingFilterByName(report, "ORDER_ID", registrationContext.Order.Id);
                return builder.Build();
            }
            if (dataContext is AttendantConfirmationContext attendantConfirmationContext)
            {
                // Both course and participant must be restricted; each falls back to the matching
                // ANMELDUNG column when the report lacks the filter.
                if (!builder.TryAddMatchingFilterByName(report, COL_NAME_KURS_ID, attendantConfirmationContext.OrderDetail.CourseId.ToInt()))
                {
                    s_log.DebugFormat("Could not find report filter 'KURS_ID'. Falling back to 'ANMELDUNG.KURS_ID'.");
                    builder.AddSql(new ReportFilter() { Name = "Kurs-Id", Operator = ReportFilterOperator.equals, Value = attendantConfirmationContext.OrderDetail.CourseId.LocalId }, $" and ANMELDUNG.KURS_ID = {_sqlDialectHelper.ParamPrefix}0 ", attendantConfirmationContext.OrderDetail.CourseId.LocalId.ToInt());
                }
                if (!builder.TryAddMatchingFilterByName(report, "TEILN_ID", attendantConfirmationContext.Attendant.PersonId.LocalId.ToInt()))
                {
                    s_log.Debug($"Could not find report filter 'TEILN_ID'. Falling back to 'ANMELDUNG.TEILN_ID'.");
                    builder.AddSql(new ReportFilter() { Name = "Teiln-Id", Operator = ReportFilterOperator.equals, Value = attendantConfirmationContext.Attendant.PersonId.LocalId }, $" and ANMELDUNG.TEILN_ID = {_sqlDialectHelper.ParamPrefix}0 ", attendantConfirmationContext.Attendant.PersonId.LocalId.ToInt());
                }
                builder.TryAddMatchingFilterByName(report, "TAN", attendantConfirmationContext.Order.Tan);
                builder.TryAddMatchingFilterByName(report, "ORDER_ID", attendantConfirmationContext.Order.Id);
                return builder.Build();
            }
            if (dataContext is OrderDetailsConfirmationContext orderDetailsConfirmationContext)
            {
                // Course falls back to ANMELDUNG.KURS_ID; the address, TAN and order filters are
                // applied only if the report defines them.
                if (builder.TryAddMatchingFilterByName(report, COL_NAME_KURS_ID, orderDetailsConfirmationContext.OrderDetail.CourseId.ToInt()) == false)
                {
                    s_log.Debug($"Could not find report filter 'KURS_ID'. Falling back to 'ANMELDUNG.KURS_ID'.");
                    builder.AddSql(new ReportFilter() { Name = "Kurs-Id", Operator = ReportFilterOperator.equals, Value = orderDetailsConfirmationContext.OrderDetail.CourseId.LocalId }, $" and ANMELDUNG.KURS_ID = {_sqlDialectHelper.ParamPrefix}0 ", orderDetailsConfirmationContext.OrderDetail.CourseId.LocalId.ToInt());
                }
                builder.TryAddMatchingFilterByName(report, "ADRESSEN_ID", orderDetailsConfirmationContext.Order.UserAccountId.LocalId.ToInt());
                builder.TryAddMatchingFilterByName(report, COL_NAME_KURS_ID, orderDetailsConfirmationContext.OrderDetail.CourseId.ToInt());
                builder.TryAddMatchingFilterByName(report, "TAN", orderDetailsConfirmationContext.Order.Tan);
                builder.TryAddMatchingFilterByName(report, "ORDER_ID", orderDetailsConfirmationContext.Order.Id);
                return builder.Build();
            }
            if (dataContext is BookingConfirmationMailContext orderConfirmationContext)
            {
                builder.TryAddMatchingFilterByName(report, "ADRESSEN_ID", orderConfirmationContext.Order.UserAccountId.LocalId.ToInt());
                builder.TryAddMatchingFilterByName(report, COL_NAME_EMPFAENGER_ID, orderConfirmationContext.Order.BillToAddressId.LocalId.ToInt());
                // Bank account filters are tried only when payment details exist and carry a
                // non-empty account id.
                if (orderConfirmationContext.Order.PaymentDetails != null && !orderConfirmationContext.Order.PaymentDetails.BankAccountId.IsNullOrEmpty())
                {
                    builder.TryAddMatchingFilterByName(report, "KONTO_ID", orderConfirmationContext.Order.PaymentDetails.BankAccountId);
                    builder.TryAddMatchingFilterByName(report, COL_NAME_BANKKONTEN_ID, orderConfirmationContext.Order.PaymentDetails.BankAccountId);
                }
                builder.TryAddMatchingFilterByName(report, "TAN", orderConfirmationContext.Order.Tan);
                builder.TryAddMatchingFilterByName(report, "ORDER_ID", orderConfirmationContext.Order.Id);
                // A clause of 13 characters or fewer is discarded and replaced by a single
                // restriction on the ordering user's address, so the report is never run with only
                // that short clause.
                if (builder.Length <= 13)
                {
                    builder.Clear();
                    builder.AddSql(new ReportFilter() { Name = "User-Id", Operator = ReportFilterOperator.equals, Value = orderConfirmationContext.Order.UserAccountId.ToString() }, $" and ADRESSEN.ADRESSEN_ID = {_sqlDialectHelper.ParamPrefix}0 ", orderConfirmationContext.Order.UserAccountId.LocalId.ToInt());
                }
                return builder.Build();
            }
            // A mandate context with a null Bank, or with neither holder id nor account id, does
            // not match here and ends at the exception below.
            if (dataContext is RequestMandateDataContext mandateDataContext && mandateDataContext.Bank != null)
            {
                if (!mandateDataContext.Bank.AccountHolderId.IsEmpty() ||
                    !mandateDataContext.Bank.Id.IsNullOrEmpty())
                {
                    if (!mandateDataContext.Bank.AccountHolderId.IsEmpty())
                        if (!builder.TryAddMatchingFilterByName(report, "ADRESSEN_ID",
                            mandateDataContext.Bank.AccountHolderId.LocalId.ToInt()))
                        {
                            builder.AddSql(new ReportFilter()
                            {
                                Name = "Konto-Inhaber-Id",
                                Operator = ReportFilterOperator.equals,
                                Value = mandateDataContext.Bank.AccountHolderId.LocalId,
                            }, $" and ADRESSEN.ADRESSEN_ID = {_sqlDialectHelper.ParamPrefix}0 ",
                                            mandateDataContext.Bank.AccountHolderId.LocalId.ToInt());
                        }
                    if (!mandateDataContext.Bank.Id.IsNullOrEmpty())
                    {
                        // KONTO_ID is tried first and BANKKONTEN_ID only if that fails; the fixed
                        // BANKKONTEN condition is added only when neither filter exists.
                        if (!builder.TryAddMatchingFilterByName(report, "KONTO_ID",
                            mandateDataContext.Bank.Id.ToInt())
                            && !builder.TryAddMatchingFilterByName(report, COL_NAME_BANKKONTEN_ID,
                                mandateDataContext.Bank.Id.ToInt()))
                        {
                            builder.AddSql(new ReportFilter()
                            {
                                Name = "Konto-Id",
                                Operator = ReportFilterOperator.equals,
                                Value = mandateDataContext.Bank.Id,
                            }, $" and BANKKONTEN.BANKKONTEN_ID = {_sqlDialectHelper.ParamPrefix}0 ",
                                             mandateDataContext.Bank.Id.ToInt());
                        }

                    }
                    // As in the booking branch, a clause of 13 characters or fewer is replaced by
                    // a restriction on the account holder's address alone.
                    if (builder.Length <= 13)
                    {
                        builder.Clear();
                        builder.AddSql(new ReportFilter()
                        {
                            Name = "Konto-Inhaber-Id",
                            Operator = ReportFilterOperator.equals,
                            Value = mandateDataContext.Bank.AccountHolderId.ToString(),
                        }, $" and ADRESSEN.ADRESSEN_ID = {_sqlDialectHelper.ParamPrefix}0 ",
                                                         mandateDataContext.Bank.AccountHolderId.ToInt());
                    }
                    return builder.Build();
                }
            }

            if (dataContext is DynamicMailContext customContext)
            {
                if (customContext.Data != null)
                {
                    // Every data entry whose key starts with "__REP_FILTER_" (any case)
                    // contributes its value verbatim as SQL after "and"; no parameters are bound.
                    // A null Data yields an empty clause.
                    var filterEntries = from e in customContext.Data
                                        where e.Key.StartsWithIgnoreCase("__REP_FILTER_")
                                        select e;
                    foreach (var filterEntry in filterEntries)
                        builder.AddSql(new ReportFilter()
                        {
                            Name = $"Dyn.-Filter: {filterEntry.Key}",
                            Operator = ReportFilterOperator.unspecified,
                            Value = filterEntry.Value?.ToString()
                        },
                            $"and {filterEntry.Value}");
                }
                return builder.Build();
            }
            // Reached for any other context type, and for mandate contexts that were skipped
            // above.
            throw new NotSupportedException(
                $"Reports do not support scope other than {nameof(InternalRegistrationContext)}, {nameof(AttendantConfirmationContext)}, {nameof(OrderDetailsConfirmationContext)}, {nameof(BookingConfirmationMailContext)}, {nameof(RequestMandateDataContext)}.");
        }
        /// <summary>
        /// Restricts a report to what a lecturer may see. lecturerId is an ADRESSEN_ID that is
        /// translated to a DOZENT_ID through a subquery; courseId is optional.
        /// </summary>
        protected override WhereClauseInfo PrepareWhereClauseLecturer(InternalReport report, string courseId, string lecturerId)
        {
            var builder = CreateWhereBuilder();
            var lecturerReportFilter = report.TryFindMatchingFilter(COL_NAME_DOZENT_ID, false);
            var courseReportFilter = report.TryFindMatchingFilter(COL_NAME_KURS_ID, false);

            // When the report defines DOZENT_ID or KURS_ID filters, their field names, escaped for
            // the dialect, carry the conditions; otherwise DOZENT2KURS columns are used.
            if (lecturerReportFilter != null || courseReportFilter != null)
            {
                if (lecturerReportFilter != null)
                {
                    // The report-filter form also requires DOZENT_ID > 0, unlike the DOZENT2KURS
                    // fallback below.
                    builder.AddSql(lecturerReportFilter,
                        $" and {_sqlDialectHelper.Escape(lecturerReportFilter.FieldName, report.UseSqlTranslator)} in " +
                        $"(SELECT ad.DOZENT_ID from ADRESSEN ad where ad.ADRESSEN_ID= {_sqlDialectHelper.ParamPrefix}0 and ad.DOZENT_ID>0)", lecturerId.ToInt());
                }
                else
                {
                    builder.AddSql(new ReportFilter() { Name = "Dozent-Id", Operator = ReportFilterOperator.equals, Value = lecturerId },
                        $" and DOZENT2KURS.DOZENT_ID in (SELECT ad.DOZENT_ID from ADRESSEN ad where ad.ADRESSEN_ID = {_sqlDialectHelper.ParamPrefix}0)", lecturerId.ToInt());
                }

                if (!string.IsNullOrEmpty(courseId))
                {
                    if (courseReportFilter != null)
                    {
                        builder.AddSql(courseReportFilter,
                            $" and {_sqlDialectHelper.Escape(courseReportFilter.FieldName, report.UseSqlTranslator)} = " +
                            $"{_sqlDialectHelper.ParamPrefix}0 ",
                            courseId.ToInt());
                    }
                    else
                    {
                        builder.AddSql(new ReportFilter() { Name = "Kurs-Id", Operator = ReportFilterOperator.equals, Value = courseId },
                            $" and DOZENT2KURS.KURS_ID = {_sqlDialectHelper.ParamPrefix}0 ",
                            courseId.ToInt());
                    }
                }
            }
            else
            {
                // Without such filters, access is checked with an EXISTS over DOZENT2KURS
                // assignments in status 'Zugeordnet'.
                var lessonIdFilter = report.TryFindMatchingFilterByType(ReportFilterDataType.LessonId);

                if (!string.IsNullOrEmpty(courseId))
                {
                    // The course column comes from a LessonId-typed filter if it has a non-blank
                    // field name, else KURS.KURS_ID. Parameter 0 is the course and parameter 1 the
                    // lecturer, e.g. course "12" and lecturer "7" bind 12 and 7.
                    var courseFieldName = lessonIdFilter != null && !lessonIdFilter.FieldName.IsNullOrEmptyAfterTrim() ? lessonIdFilter.FieldName : "KURS.KURS_ID";
                    builder.AddSql(new ReportFilter() { Name = "D2K-Check", Operator = ReportFilterOperator.equals, Value = "" },
                        $" and exists " +
                        $"(select d2k.DOZENT2KURS_ID from DOZENT2KURS d2k " +
                        $"inner join ADRESSEN ad on d2k.DOZENT_ID=ad.DOZENT_ID " +
                        $"where {_sqlDialectHelper.Escape(courseFieldName, report.UseSqlTranslator)} = d2k.KURS_ID and d2k.KURS_ID={_sqlDialectHelper.ParamPrefix}0 " +
                        $"and ad.ADRESSEN_ID={_sqlDialectHelper.ParamPrefix}1 and d2k.status='Zugeordnet')", courseId.ToInt(), lecturerId.ToInt());
                }
                else
                {
                    // Without a course this subquery does not reference the outer query, so it is
                    // either true for every row or for none, depending on whether the lecturer has
                    // any assignment.
                    builder.AddSql(new ReportFilter() { Name = "D2K-Check", Operator = ReportFilterOperator.equals, Value = "" },
                        $" and exists " +
                        $"(select d2k.DOZENT2KURS_ID from DOZENT2KURS d2k " +
                        $"inner join ADRESSEN ad on d2k.DOZENT_ID=ad.DOZENT_ID " +
                        $"where ad.ADRESSEN_ID={_sqlDialectHelper.ParamPrefix}0 and d2k.status='Zugeordnet')", lecturerId.ToInt());
                }
            }
            return builder.Build();
        }
        /// <summary>
        /// Turns writable byte[] columns into string columns of the same name by decoding each
        /// value as ASCII; read-only byte columns are left untouched.
        /// </summary>
        private static void ConvertByteColumns(DataTable dt)
        {
            var columnList = new List<String>();
            foreach (DataColumn dc in dt.Columns)
            {
                // GetType with ignoreCase resolves "system.byte[]" to System.Byte[].
                if (dc.DataType == Type.GetType("system.byte[]", false, true) && !dc.ReadOnly)
                    columnList.Add(dc.ColumnName);
            }
            if (columnList.IsNullOrEmpty()) return;
            for (int i = 0; i < columnList.Count; i++)
                dt.Columns.Add(columnList[i] + "_TMPRTF", typeof(String));

            var ascii = new System.Text.ASCIIEncoding();
            foreach (DataRow dr in dt.Rows)
            {
                for (int i = 0; i < columnList.Count; i++)
                {
                    // DBNull values are skipped, so those rows keep DBNull in the new column.
                    if (dr[columnList[i].ToString()] != DBNull.Value)
                    {
                        byte[] byteArray = (byte[])dr[columnList[i].ToString()];
                        dr[columnList[i].ToString() + "_TMPRTF"] = ascii.GetString(byteArray);
                    }
                }
            }
            for (int i = 0; i < columnList.Count; i++)
            {
                // The original is removed before the rename; afterwards the converted column sits
                // at the end of the table, e.g. byte column "TEXT" becomes a string "TEXT" as the
                // last column.
                dt.Columns.Remove(columnList[i].ToString()); // avoid ColumnName conflick
                dt.Columns[columnList[i] + "_TMPRTF"].ColumnName = columnList[i].ToString();
            }
        }
        /// <summary>
        /// Writes each row's mandate reference into MANDAT_REFERENZ using the pending mandate
        /// looked up by the row's BANKKONTEN_ID.
        /// </summary>
        private static void AddSepaMandateReferenceId(IOrmLiteDbContext dbContext, DataTable dt, bool oneOffSepaMandate)
        {
            dt.GarantyColumn<string>(COL_NAME_MANDAT_REFERENZ, false);
            // The column is made writable and widened to 248 characters before rows are filled,
            // since it may come from the query with other settings.
            dt.Columns[COL_NAME_MANDAT_REFERENZ].ReadOnly = false;
            dt.Columns[COL_NAME_MANDAT_REFERENZ].MaxLength = 248;
            foreach (DataRow dr in dt.Rows)
            {
                int bankkontoId = dr[COL_NAME_BANKKONTEN_ID].ToInt();
                if (oneOffSepaMandate)
                {
                    // One-off mandates are looked up per registration, so rows must then also
                    // contain ANMELD_ID.
                    int registrationId = dr[COL_NAME_ANMELD_ID].ToInt();
                    MANDATE_OFFEN m = MandateExtensions.GetPendingMandate(dbContext, bankkontoId, registrationId);
                    dr[COL_NAME_MANDAT_REFERENZ] = m.Referenz;
                }
                else
                {
                    // Recurring mandates pass 0 as the registration id, so the lookup depends on
                    // the bank account alone.
                    MANDATE_OFFEN m = MandateExtensions.GetPendingMandate(dbContext, bankkontoId, 0);
                    dr[COL_NAME_MANDAT_REFERENZ] = m.Referenz;
                }
            }
        }
    }
}
