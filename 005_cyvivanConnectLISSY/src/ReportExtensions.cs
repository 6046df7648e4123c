/*
 * Converts report definitions stored as REP_WITH_SC rows to InternalReport objects and back, and
 * writes and reads a '$'-separated text form of a row. ToReport resolves SQL placeholders from an
 * optional selection query and derives tags when none are given. It builds filters either from the
 * line-based REP_SELVAR text or, when that text is empty, from the selection query's filter rows.
 * PopulateWithReport writes the editable fields of an InternalReport back and normalizes line
 * breaks to CRLF. ToExportString and PopulateFromLegacyReport use the same field order, so an
 * exported string can be read into a row again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.LISSY.BusinessLogic;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
	public static class ReportExtensions
	{
		public static InternalReport ToReport(this REP_WITH_SC liste,
			SelQueryInfo selQuery = null,
			List<string> tags = null)
		{
			InternalReport res = new InternalReport
			{
				Id = liste.Id.ToString(),
				Name = liste.REP_FLABEL,
				Description = liste.REP_BEMERKUNG,
				Filters = new List<InternalReportFilter>(),
				IsOneOffSepaMandate = (liste.REP_MANDAT.ToBoolean() && liste.REP_MANDAT_EINMALIG.ToBoolean()),
				IsSepaMandate = (liste.REP_MANDAT.ToBoolean()),
				UseSqlTranslator = (!liste.REP_NOTRANSLATOR.ToBoolean()),
				
				UseExplicitDataRelations = false
			};

			// Tags supplied by the caller win; only a null or empty list triggers DeriveTags.
			res.Tags = tags.IsNullOrEmpty() ? DeriveTags(liste).Safe().ToList() : tags;

			if (selQuery != null)
			{
				// Placeholders in all four SQL parts are replaced from the selection query's
				// variables; without a selection query the SQL is taken unchanged.
				var selPh = selQuery.SelQuery.GetSelQueryVariableDic();

				res.SqlMain = selPh.Eval(liste.REP_SELECT);
				res.SqlPre = selPh.Eval(liste.REPSC_PRE);
				res.SqlPost = selPh.Eval(liste.REPSC_POST);
				res.SqlOrderBy = selPh.Eval(liste.REP_ORDER);
			}
			else
			{
				res.SqlMain = liste.REP_SELECT;
				res.SqlPre = liste.REPSC_PRE;
				res.SqlPost = liste.REPSC_POST;
				res.SqlOrderBy = liste.REP_ORDER;
			}

			// Construct filters from old legacy config in REP_SELVAR
			if (!liste.REP_SELVAR.IsNullOrEmpty())
			{
				// Empty lines are dropped before rows are counted, so rows are recognized only by
				// their position among non-empty lines. Row 0 holds labels, row 1 field names and
				// row 2 types, followed by optional rows for visibility, default operator and
				// default value. Within each row, entries are comma-separated and matched by
				// filter index.
				string[] filterDefinitions = liste.REP_SELVAR.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

				// With fewer than three rows no filters are built at all, and the selection-query
				// filters below are not used either, because this branch was already taken.
				if (filterDefinitions.Length >= 3)
				{
					string[] fLabel = filterDefinitions[0].Split(',');
					string[] fField = filterDefinitions[1].Split(',');
					string[] fType = filterDefinitions[2].Split(',');

					// Types and the optional rows may be shorter than the labels; missing entries
					// fall back to the defaults below.
					if (fLabel.Length != fField.Length)
					{
						throw new ReportingException("ReportingInvalidFilters", "Number of filter labels does not match number of field names!");
					}

					string[] fVisibility = new string[0];
					string[] fDefaultOp = new string[0];
					string[] fDefaultVal = new string[0];

					if (filterDefinitions.Length >= 4)
						fVisibility = filterDefinitions[3].Split(',');

					if (filterDefinitions.Length >= 5)
						fDefaultOp = filterDefinitions[4].Split(',');

					if (filterDefinitions.Length >= 6)
						fDefaultVal = filterDefinitions[5].Split(',');

					// Example: labels "From,To", fields "a.x,a.y", types "D,V" and visibility "m"
					// give filter 1, shown with Variable false, and filter 2 with Variable true
					// and Show not set. Ids are the 1-based position, so a skipped filter leaves a
					// gap.
					for (int i = 0; i < fLabel.Length; i++)
					{
						try
						{
							var filter = new InternalReportFilter
							{
								Id = (i + 1).ToString(),
								Name = fLabel[i].Trim(),
								FieldName = fField[i].Trim(),
								DataType = (i < fType.Length) ? fType[i].ToReportFilterDataType() : ReportFilterDataType.varchar,
								Variable = i < fType.Length && fType[i].StartsWith("V", StringComparison.CurrentCultureIgnoreCase)
							};

							if (i < fVisibility.Length)
								filter.Show = StringHelper.SafeTrim(fVisibility[i]).EqualsIgnoreCase("m") ? true : false;

							if (i < fDefaultOp.Length)
								filter.DefaultOperator = fDefaultOp[i].ToReportFilterOperator();

							if (i < fDefaultVal.Length)
								filter.DefaultValue = fDefaultVal[i];

							res.Filters.Add(filter);
						}
						catch (NotSupportedException ex)
						{
							s_log.Warn($"Could not add filter '{fLabel[i]}' for report {res.Name}: {ex.Message} => Skip it.", ex);
						}
					}
				}
			}
			else if (!selQuery?.Filters.IsNullOrEmpty() ?? false)
			{
				foreach (var argument in selQuery.Filters)
				{
					try
					{
						// A null DEFAULT_OPERATOR is replaced by an empty string before
						// conversion, and a null DATA_TYPE gives Variable false.
						var filter = new InternalReportFilter
						{
							Id = argument.Id.ToString(),
							Name = argument.NAME,
							FieldName = argument.COLUMN_SQL,
							Variable = argument.DATA_TYPE?.StartsWith("V", StringComparison.CurrentCultureIgnoreCase) ?? false,
							DataType = argument.DATA_TYPE.ToReportFilterDataType(),
							Show = argument.SHOW,
							DefaultOperator = StringHelper.WithDefault(argument.DEFAULT_OPERATOR, string.Empty).ToReportFilterOperator(),
							DefaultValue = argument.DEFAULT_VALUE,
						};

						res.Filters.Add(filter);
					}
					catch (NotSupportedException ex)
					{
						s_log.Warn($"Could not add filter '{argument.NAME}' for report {res.Name}: {ex.Message} => Skip it.", ex);
					}
				}
			}

			return res;
		}

		public static void PopulateWithReport(this REP_WITH_SC rep, InternalReport report)
		{
			rep.REP_FLABEL = report.Name;
			// Description and the three SQL parts are stored with CRLF line breaks. REP_ORDER is
			// copied unchanged, and filters and tags are not written back.
			rep.REP_BEMERKUNG = report.Description.NormalizeLineBreaks("\r\n");
			rep.REP_SELECT = report.SqlMain.NormalizeLineBreaks("\r\n");
			rep.REPSC_PRE = report.SqlPre.NormalizeLineBreaks("\r\n");
			rep.REPSC_POST = report.SqlPost.NormalizeLineBreaks("\r\n");
			rep.REP_ORDER = report.SqlOrderBy;
			// Example: a Path of "reports/Course.LST" gives REP_DATEI "Course" and REP_FORTYP
			// "LST" once the dot is removed; a path without an extension leaves REP_FORTYP empty.
			rep.REP_DATEI = Path.GetFileNameWithoutExtension(report.Path);
			rep.REP_FORTYP = Path.GetExtension(report.Path);
			if (!rep.REP_FORTYP.IsNullOrEmpty())
				rep.REP_FORTYP = rep.REP_FORTYP.Replace(".", string.Empty);
			// The flag is stored negated, matching ToReport, which sets UseSqlTranslator when
			// REP_NOTRANSLATOR is false.
			rep.REP_NOTRANSLATOR = (!report.UseSqlTranslator).ToJN();
			rep.REP_MANDAT = (report.IsSepaMandate).ToJN();
			rep.REP_MANDAT_EINMALIG = (report.IsOneOffSepaMandate).ToJN();
		}

		[Obsolete("Do not use those - only for tests!")]
		public static void PopulateWithReport(this REP_WITH_SC rep, REP_WITH_SC other)
		{
			rep.REP_FLABEL = other.REP_FLABEL;
			rep.REP_BEMERKUNG = other.REP_BEMERKUNG.NormalizeLineBreaks("\r\n");
			rep.REP_SELECT = other.REP_SELECT.NormalizeLineBreaks("\r\n");
			rep.REPSC_PRE = other.REPSC_PRE.NormalizeLineBreaks("\r\n");
			rep.REPSC_POST = other.REPSC_POST.NormalizeLineBreaks("\r\n");
			rep.REP_ORDER = other.REP_ORDER;
			rep.REP_SELVAR = other.REP_SELVAR.NormalizeLineBreaks("\r\n");
			rep.REP_DATEI = other.REP_DATEI;
			rep.REP_FORTYP = other.REP_FORTYP;
			rep.REP_STYP = other.REP_STYP;
			rep.REP_STYPBEZ = other.REP_STYPBEZ;
			rep.REP_STD = other.REP_STD;
			rep.SEL_QUERY_ID = other.SEL_QUERY_ID;
			rep.SEL_QUERY_NAME = other.SEL_QUERY_NAME;
			rep.REP_NOTRANSLATOR = other.REP_NOTRANSLATOR;
			rep.REP_MANDAT = other.REP_MANDAT;
			rep.REP_MANDAT_EINMALIG = other.REP_MANDAT_EINMALIG;
			rep.REP_AKTIV = other.REP_AKTIV;
			rep.REP_WEBFREIGABE = other.REP_WEBFREIGABE;
			rep.REP_FAVORIT = other.REP_FAVORIT;
		}

		public static string GetFileName(this REP rep)
		{
			// Without a stored type, the file name gets the extension "LST".
			string reportType = StringHelper.WithDefault(rep.REP_FORTYP, "LST");
			return rep.REP_DATEI + "." + reportType;
		}

		public static string ToExportString(this REP_WITH_SC repInfo)
		{
			var sb = new System.Text.StringBuilder();

			// Writes 19 fields, each followed by '$', in the order PopulateFromLegacyReport reads
			// them. The fourth slot is written empty where the reader expects REP_STYPBEZ.
			// REP_REFTABLE is written twice, and the second copy lands in the slot the reader
			// ignores. A '$' inside any value would shift every later field.
			sb.Append(repInfo.REP_FLABEL).Append("$");
			sb.Append(repInfo.REP_DATEI).Append("$");
			sb.Append(repInfo.REP_STYP).Append("$");
			sb.Append("").Append("$");
			sb.Append(repInfo.REP_ORDER).Append("$");
			sb.Append(repInfo.REP_REFTABLE).Append("$");
			sb.Append(repInfo.REP_REFTABLE).Append("$");
			sb.Append(repInfo.REP_ANZBLOB.GetValueOrDefault(0)).Append("$");
			sb.Append(repInfo.REP_SELECT).Append("$");
			sb.Append(repInfo.REPSC_PRE).Append("$");
			sb.Append(repInfo.REPSC_POST).Append("$");
			sb.Append(repInfo.REP_SELVAR).Append("$");
			sb.Append(repInfo.REP_FORTYP).Append("$");
			sb.Append(repInfo.REP_STD).Append("$");
			sb.Append(repInfo.REP_BEMERKUNG).Append("$");
			sb.Append(repInfo.REP_SCHNELL).Append("$");
			sb.Append(repInfo.REP_MANDAT).Append("$");
			sb.Append(repInfo.REP_MANDAT_EINMALIG).Append("$");
			sb.Append(repInfo.REP_NOTRANSLATOR).Append("$");

			return sb.ToString();
		}

		public static void PopulateFromLegacyReport(this REP_WITH_SC repSc, string txtContent)
		{
			if (repSc == null)
			{
				throw new ArgumentNullException(nameof(repSc));
			}

			// The lambdas are matched to fields by position, so their order must stay in step with
			// ToExportString; the seventh field is discarded.
			txtContent.SplitAndExtract('$',
				FLabel => repSc.REP_FLABEL = FLabel,
				fDatei => repSc.REP_DATEI = fDatei,
				fStyp => repSc.REP_STYP = fStyp,
				fStypBez => repSc.REP_STYPBEZ = fStypBez,
				fOrder => repSc.REP_ORDER = fOrder,
				fRefTable => repSc.REP_REFTABLE = fRefTable,
				_ => { },
				fAnzBlob => repSc.REP_ANZBLOB = fAnzBlob.ToShort(),
				fSelect => repSc.REP_SELECT = fSelect,
				fPre => repSc.REPSC_PRE = fPre,
				fPost => repSc.REPSC_POST = fPost,
				fSelVar => repSc.REP_SELVAR = fSelVar,
				fForTyp => repSc.REP_FORTYP = fForTyp,
				fStd => repSc.REP_STD = fStd,
				fBemerkung => repSc.REP_BEMERKUNG = fBemerkung,
				fSchnell => repSc.REP_SCHNELL = fSchnell,
				fMandat => repSc.REP_MANDAT = fMandat,
				fMandatEinmalig => repSc.REP_MANDAT_EINMALIG = fMandatEinmalig,
				fNoTranslator => repSc.REP_NOTRANSLATOR = fNoTranslator
			);
		}


		/// <summary>
		/// Used only to log filters that ToReport skips.
		/// </summary>
		private static readonly ServiceStack.Logging.ILog s_log = ServiceStack.Logging.LogManager.GetLogger(typeof(ReportExtensions));

		private static IEnumerable<string> DeriveTags(REP_WITH_SC rep)
		{
			// A blank REP_STYP yields no topic tag, while any unknown non-blank code yields the
			// "none" topic.
			if (!string.IsNullOrWhiteSpace(rep.REP_STYP))
			{
				switch (rep.REP_STYP.ToUpper())
				{
					case "KS":
						yield return "cyvivan:report_topic:course";
						break;

					case "DP": case "DK":
						yield return "cyvivan:report_topic:lecturer";
						break;

					case "RG": case "RE": case "AR":
						yield return "cyvivan:report_topic:attendee";
						yield return "cyvivan:report_function:invoice";
						break;

					case "VG": case "VE": case "VR": case "AV": case "HV":
						yield return "cyvivan:report_topic:lecturer";
						yield return "cyvivan:report_function:contract";
						break;

					default:
						yield return "cyvivan:report_topic:none";
						break;
				}
			}
			
			// Example: REP_STYP "rg" with the label "Invoices Excel" yields the attendee topic,
			// the invoice function and excel_force. A null label compares as null and adds
			// nothing.
			if (rep.REP_FLABEL?.IndexOf("excel", StringComparison.CurrentCultureIgnoreCase) > -1)
			{
				yield return "cyvivan:report_export_type:excel_force";
			}
		}
	}
}
