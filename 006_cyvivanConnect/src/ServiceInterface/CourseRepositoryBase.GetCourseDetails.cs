/*
 * Builds the course-detail records for an export, keyed by course id, by running the SQL templates
 * of the "CourseDetails" section against the context's connection. Each template is evaluated with
 * ctx.Variables and bound with ctx.Parameters, so the variables written first (VITA,
 * DATE_CHECK_CANCELLATION, ExtraFeeForBankTransferId) must be in place before the templates that
 * use them run. When ctx.Courses starts empty, the base rows are loaded and enriched with change
 * actions, fees, variations and sub-modules. Dates and lecturers are then attached, and, unless
 * OnlyCoreData is set, many optional lists as well. Each course is finally given tax data,
 * scripted post-processing and an export-type change action; warning 162 (unreachable code) is
 * suppressed for the file.
 */
#pragma warning disable 162

using System;
using System.Collections.Generic;
using System.Data;
using ServiceStack.OrmLite;
using ServiceStack;
using cyvivan.Connect.ServiceModel;
using System.Linq;
using ServiceStack.Caching;
using ServiceStack.Logging;
using static cyvivan.Connect.ServiceInterface.ScriptHelper;

namespace cyvivan.Connect.ServiceInterface
{
    public abstract partial class CourseRepositoryBase : ICourseRepository
    {
        /// <summary>
        /// Fills and returns ctx.Courses, the same dictionary instance the caller passed in; the
        /// one exception is the early return of a new empty dictionary when the base query yields
        /// no rows. It writes several entries into ctx.Variables that stay set after the call. The
        /// optional customQueries callback runs only on the non-core path, after the standard lists
        /// are attached and before the cooperation step.
        /// </summary>
        public virtual Dictionary<string, CourseDetails> GetCourseDetails(ICourseDetailsQueryContext ctx, Action<ICourseDetailsQueryContext> customQueries = null)
        {
            // The label gets a "(CORE)" suffix when only core data is requested; every Measure
            // call below records a named step inside this timing scope until the using block ends.
            using (var watch = new StopWatchContext($"Collect course details{(ctx.OnlyCoreData ? "(CORE)" : "")}"))
            {
                // When LecturerAccountOptions is null, this method writes neither VITA nor
                // DATE_CHECK_CANCELLATION, so whatever ctx.Variables already holds for them is
                // what the templates see.
                if (ConfigurationManager.Settings.LecturerAccountOptions != null)
                {
                    // Chooses the SQL column expression that templates substitute for the VITA
                    // placeholder, based on the configured mapping for this target system.
                    if (ConfigurationManager.Settings.TargetSystemOptions.TargetType == TargetSystemEnum.Privoria)
                    {
                        switch (ConfigurationManager.Settings.LecturerAccountOptions.PrivoriaVitaMapping)
                        {
                            // For example, the Profil mapping makes a template's VITA placeholder
                            // expand to the text d.profil.
                            case PrivoriaDozVitaMapping.Profil:
                                ctx.Variables["VITA"] = "d.profil";
                                break;
                            case PrivoriaDozVitaMapping.Info:
                                ctx.Variables["VITA"] = "d.info";
                                break;
                            // Any unmapped enum value yields the literal SQL null, so the template
                            // still gets a valid column expression that returns no vita text.
                            default:
                                ctx.Variables["VITA"] = "null";
                                break;
                        }
                    }
                    else if (ConfigurationManager.Settings.TargetSystemOptions.TargetType == TargetSystemEnum.LISSY)
                    {
                        // The same VITA placeholder, with its own mapping enum and column
                        // expressions for this target type.
                        switch (ConfigurationManager.Settings.LecturerAccountOptions.LissyDozVitaMapping)
                        {
                            case LissyDozVitaMapping.NotizPlain:
                                ctx.Variables["VITA"] = "n.VALUEPLAIN";
                                break;
                            case LissyDozVitaMapping.NotizRtf:
                                ctx.Variables["VITA"] = "n.VALUE2";
                                break;
                            case LissyDozVitaMapping.Webtext:
                                ctx.Variables["VITA"] = "d.webtext";
                                break;
                            // As above, an unmapped value falls back to a SQL null expression.
                            default:
                                ctx.Variables["VITA"] = "null";
                                break;
                        }

                        // The filter is used only when the database version string parses and is
                        // at least s_version1921; an unparseable or older version gets 1=1, a
                        // condition that is always true, so the template's WHERE clause stays
                        // valid but filters nothing.
                        if (Version.TryParse(State.DbVersion, out var ver) && ver >= s_version1921)
                            ctx.Variables["DATE_CHECK_CANCELLATION"] = "t.ausfall = 0";
                        else
                            ctx.Variables["DATE_CHECK_CANCELLATION"] = "1=1";
                    }
                }

                // The base load and its first enrichment steps run only when the caller supplies
                // no courses. A caller that passes pre-filled courses skips the base query, change
                // actions, visibility check, fees, variations, sub-modules and HashCode. Those
                // courses only receive the dates, lecturers and later steps.
                if (ctx.Courses.IsNullOrEmpty())
                {
                    // The template text contains placeholders such as VITA; Eval replaces them
                    // from ctx.Variables, while values meant for the database go separately
                    // through ctx.Parameters.
                    var courseDetailsQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseDetails");
                    var query = ctx.Variables.Eval(courseDetailsQuery.Statement);
                    foreach (var value in ctx.DbContext.Connection.SqlList<CourseDetails>(query, ctx.Parameters))
                    {
                        // Assignment through the indexer means that if two rows share a CourseId,
                        // the later row replaces the earlier one rather than throwing.
                        ctx.Courses[value.CourseId] = value;
                    }
                    watch.Measure("CourseDetails", true);

                    // No rows means nothing to enrich, so everything below, including
                    // post-processing, is skipped.
                    if (ctx.Courses.Count == 0)
                        return new Dictionary<string, CourseDetails>();

                    // Only differential exports need per-course change actions; for the other
                    // export types DbChangeAction is left as loaded or set in the final switch.
                    if (ctx.ExportType == ExportType.Diff)
                    {
                        var evaluationQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseDbChangeAction");
                        var query2 = ctx.Variables.Eval(evaluationQuery.Statement);
                        // This query receives only the evaluated text and no ctx.Parameters. Rows
                        // whose course id was not loaded above are ignored by the ContainsKey
                        // check.
                        foreach (var r in ctx.DbContext.Connection.Select<CourseDbChangeAction>(query2))
                        {
                            if (ctx.Courses.ContainsKey(r.CourseId))
                                ctx.Courses[r.CourseId].DbChangeAction = r.DbChangeAction;
                        }
                        watch.Measure("CourseDbChangeAction", true);
                    }

                    // With ExplainStatus set, all loaded courses are passed together to the
                    // visibility check before fees are attached.
                    if (ctx.ExplainStatus)
                    {
                        CheckIfCourseIsInCurrentExport(ctx.DbContext, ctx.Variables, ctx.Parameters, ctx.Courses.Values);
                        watch.Measure("CourseCheckVisibility", true);
                    }
                    var feesQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseFees");
                    // Set before GetReferences evaluates the fee template, because the template
                    // can reference this placeholder; the entry stays in ctx.Variables for all
                    // later templates, including the sub-module fee query.
                    ctx.Variables["ExtraFeeForBankTransferId"] = ConfigurationManager.Settings.BookingOptions.ExtraFeeForBankTransferId;
                    // GetReferences yields key/value pairs: the key is a course id and the value
                    // is the list of rows for that course, which is matched against ctx.Courses.
                    foreach (var i in ctx.DbContext.GetReferences<CourseFee>(feesQuery, ctx.Variables, ctx.Parameters))
                    {
                        if (ctx.Courses.TryGetValue(i.Key, out var c))
                        {
                            c.Fees = i.Value;
                            // A missing RecomputeCourseFees setting counts as true, so fees are
                            // recomputed unless the option is explicitly false; a database value
                            // is kept only when the option is false and the value is present. Only
                            // fees with Condition None are summed, e.g. unconditional fees of 100
                            // and 20 plus a conditional 50 give 120.
                            if (!c.RegularFee.HasValue || (ConfigurationManager.Settings.ExportOptions.RecomputeCourseFees ?? true))
                                c.RegularFee = c.Fees.Where(x => x.Condition == FeeCondition.None).Sum(x => x.RegularFee);
                            if (!c.ReducedFee.HasValue || (ConfigurationManager.Settings.ExportOptions.RecomputeCourseFees ?? true))
                            {
                                // The reduced fee is the sum of (RegularFee - Reduction) over
                                // unconditional fees. For example, 100 with reduction 10 and 20
                                // with reduction 0 give 110; with no reductions at all the sum is
                                // 120.
                                c.ReducedFee = c.Fees.Where(x => x.Condition == FeeCondition.None).Sum(x => x.RegularFee - x.Reduction);
                                // A reduced fee equal to the regular fee carries no information,
                                // so it is cleared to null; in the example above, 110 is kept and
                                // 120 against 120 becomes null.
                                c.ReducedFee = ((c.ReducedFee == c.RegularFee) ? null : c.ReducedFee);
                            }
                            // Recomputed regardless of the option: true as soon as any
                            // unconditional fee allows a discount.
                            c.DiscountApplicable = c.Fees.Where(x => x.Condition == FeeCondition.None).Any(x => x.DiscountApplicable);
                        }
                    }
                    watch.Measure("CourseFees", true);
                    // Variations are loaded for the whole main course dictionary, after fees are
                    // attached.
                    LoadVariations(ctx, ctx.Courses);
                    watch.Measure("CourseVariations", true);

                    // The sub-module pass runs only when the caller put a SubModule entry into the
                    // variables. It temporarily repurposes the CourseId variable and restores it
                    // further down, so all sub-module queries must stay between the override and
                    // the restore.
                    if (ctx.Variables.ContainsKey("SubModule"))
                    {
                        // Saved so the main course selection can be put back after the sub-module
                        // queries have run against a different CourseId.
                        var courseIdValue = ctx.Variables["CourseId"];

                        // The SubModule value is itself template text; a blank or whitespace-only
                        // value disables the pass but still reaches the restore below.
                        var subModuleQueryValue = ctx.Variables["SubModule"].ToString();
                        if (!subModuleQueryValue.IsNullOrEmptyAfterTrim())
                        {
                            // The same CourseDetails template is reused for the sub-module
                            // courses; it is told apart from the main query through the
                            // SubModuleQuery variable set below.
                            var subModuleCoursesQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseDetails");

                            if (subModuleCoursesQuery != null && !subModuleCoursesQuery.Statement.IsNullOrEmpty())
                            {
                                // The SubModule text is evaluated against the current variables,
                                // and the result becomes the CourseId selection for every
                                // following sub-module template.
                                ctx.Variables["CourseId"] = ctx.Variables.Eval(subModuleQueryValue);
                                ctx.Variables["SubModuleQuery"] = "1";
                                // Variables are never empty here because two entries were just
                                // written, so the statement is always evaluated before it is
                                // trimmed and run.
                                var subModuleSql = (ctx.Variables.IsNullOrEmpty() ? subModuleCoursesQuery.Statement : ctx.Variables.Eval(subModuleCoursesQuery.Statement)).Trim();

                                // The sub-module courses are kept in their own dictionary, keyed
                                // by CourseId, separate from ctx.Courses; all sub-module
                                // enrichment below targets this dictionary.
                                var dc = ctx.DbContext.Connection.SqlList<CourseDetails>(subModuleSql, ctx.Parameters).ToSafeDictionary(c => c.CourseId);
                                watch.Measure("SubModule-01-CollectCourseStatus", true);

                                if (!dc.IsNullOrEmpty())
                                {
                                    // Sub-module courses are grouped by the main module they
                                    // belong to. A group is attached only when its MainModuleId is
                                    // non-empty and its LocalId names a course already in
                                    // ctx.Courses; other groups are dropped.
                                    foreach (var g in dc.Values.GroupBy(c => c.MainModuleId))
                                    {
                                        if (!g.Key.IsEmpty() && ctx.Courses.ContainsKey(g.Key.LocalId))
                                        {
                                            var c = ctx.Courses[g.Key.LocalId];
                                            // Within one main course, courses are grouped by the
                                            // combined text of id, max and min. For example, rows
                                            // with id A, max 2, min 1 form one sub-module. An A
                                            // row with max 3 forms a second sub-module. Name and
                                            // limits are taken from the first row of each group.
                                            c.SubModules = g.GroupBy(x => "{0}-{1}-{2}".Fmt(x.SubModuleId, x.SubModulePickMax, x.SubModulePickMin)).Select(x => new SubModule
                                            {
                                                SubModuleId = x.First().SubModuleId,
                                                SubModuleName = x.First().SubModuleName,
                                                SubModulePickMin = x.First().SubModulePickMin,
                                                SubModulePickMax = x.First().SubModulePickMax,
                                                Courses = x.ToList()
                                            }).ToList();
                                            // Missing values get defaults by position and size.
                                            // With four courses and no limits, the third
                                            // sub-module gets the id 2, a pick range of 1 to 4.
                                            for (int i = 0; i < c.SubModules.Count; i++)
                                            {
                                                var subModule = c.SubModules[i];
                                                if (String.IsNullOrWhiteSpace(subModule.SubModuleId))
                                                    subModule.SubModuleId = i.ToString();
                                                if (!subModule.SubModulePickMax.HasValue)
                                                    subModule.SubModulePickMax = subModule.Courses.Count;
                                                if (!subModule.SubModulePickMin.HasValue)                                                    
                                                    subModule.SubModulePickMin = 1;
                                            }
                                        }
                                    }

                                    // The fee rules mirror those for main courses above, including
                                    // the null-means-true recompute option; the CourseId variable
                                    // now selects sub-module courses, so the rows match dc.
                                    if (feesQuery != null && !feesQuery.Statement.IsNullOrEmpty())
                                    {
                                        foreach (var i in ctx.DbContext.GetReferences<CourseFee>(feesQuery, ctx.Variables, ctx.Parameters))
                                        {
                                            if (dc.TryGetValue(i.Key, out var c))
                                            {
                                                c.Fees = i.Value;
                                                if (!c.RegularFee.HasValue || (ConfigurationManager.Settings.ExportOptions.RecomputeCourseFees ?? true))
                                                    c.RegularFee = c.Fees.Where(x => x.Condition == FeeCondition.None).Sum(x => x.RegularFee);
                                                if (!c.ReducedFee.HasValue || (ConfigurationManager.Settings.ExportOptions.RecomputeCourseFees ?? true))
                                                {
                                                    c.ReducedFee = c.Fees.Where(x => x.Condition == FeeCondition.None).Sum(x => x.RegularFee - x.Reduction);
                                                    c.ReducedFee = ((c.ReducedFee == c.RegularFee) ? null : c.ReducedFee);
                                                }
                                                c.DiscountApplicable = c.Fees.Where(x => x.Condition == FeeCondition.None).Any(x => x.DiscountApplicable);
                                            }
                                        }
                                        watch.Measure("SubModule-02-GetFees", true);
                                    }

                                    // Unlike the main course date query, this one is skipped when
                                    // the template is missing or blank.
                                    var datesQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseDates");
                                    if (datesQuery != null && !string.IsNullOrWhiteSpace(datesQuery.Statement))
                                    {
                                        foreach (var i in ctx.DbContext.GetReferences<CourseDate>(datesQuery, ctx.Variables, ctx.Parameters))
                                        {
                                            if (dc.TryGetValue(i.Key, out var c))
                                            {
                                                // DateCount is simply the number of date rows
                                                // returned for the course.
                                                c.Dates = i.Value;
                                                c.DateCount = c.Dates.Count;
                                            }
                                        }
                                        watch.Measure("SubModule-03-CourseDates", true);
                                    }

                                    var lectQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseLecturers");
                                    if (lectQuery != null && !string.IsNullOrWhiteSpace(lectQuery.Statement))
                                    {
                                        foreach (var i in ctx.DbContext.GetReferences<CourseLecturer>(lectQuery, ctx.Variables, ctx.Parameters))
                                        {
                                            if (dc.TryGetValue(i.Key, out var c))
                                            {
                                                c.Lecturers = i.Value;
                                                // Each lecturer's street text is parsed after
                                                // loading, as for main courses; sub-module lecturers
                                                // do not receive qualifications.
                                                foreach (var lect in c.Lecturers)
                                                {
                                                    lect.ParseStreet();
                                                }
                                            }
                                        }
                                        watch.Measure("SubModule-04-CourseLecturers", true);
                                    }

                                    var courseVenuesQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseVenues");
                                    if (courseVenuesQuery != null && !string.IsNullOrWhiteSpace(courseVenuesQuery.Statement))
                                    {
                                        foreach (var i in ctx.DbContext.GetReferences<CourseVenue>(courseVenuesQuery, ctx.Variables, ctx.Parameters))
                                        {
                                            if (dc.TryGetValue(i.Key, out var c))
                                            {
                                                c.Venues = i.Value;
                                                // Venue street text is parsed after loading, as for
                                                // main courses.
                                                foreach (var venue in c.Venues)
                                                {
                                                    venue.ParseStreet();
                                                }
                                            }
                                        }
                                        watch.Measure("SubModule-05-CourseVenues", true);
                                    }

                                    var coursePaymentSchedulesQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CoursePaymentSchedules");
                                    if (coursePaymentSchedulesQuery != null && !string.IsNullOrWhiteSpace(coursePaymentSchedulesQuery.Statement))
                                    {
                                        foreach (var i in ctx.DbContext.GetReferences<AlternateCourseFee>(coursePaymentSchedulesQuery, ctx.Variables, ctx.Parameters))
                                        {
                                            if (dc.TryGetValue(i.Key, out var course))
                                            {
                                                // Payment-schedule rows are grouped into one fee
                                                // group per PaymentScheduleId. For example, three
                                                // rows of schedule 7 priced 100, 50 and 50 become
                                                // one group with RegularFee 200, named and
                                                // conditioned after its first row; a course without
                                                // rows keeps its previous value.
                                                course.AlternateFeeGroups = i.Value.GroupBy(x => x.PaymentScheduleId).Select(x => new AlternateFeeGroup()
                                                {
                                                    CourseId = course.CourseId,
                                                    Id = x.Key,
                                                    Name = x.First().PaymentScheduleName,
                                                    RegularFee = x.Sum(y => y.RegularFee),
                                                    Condition = x.First().Condition,
                                                    Fees = x.ToList()
                                                }).ToList();
                                            }
                                        }
                                    }
                                    watch.Measure("SubModule-06-CoursePaymentSchedules", true);

                                    // Course-specific discounts are loaded only when the booking
                                    // option enables them.
                                    if (ConfigurationManager.Settings.BookingOptions.EnableCourseSpecificDiscounts)
                                    {
                                        var query3 = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseDiscounts");
                                        if (query3 != null && !string.IsNullOrWhiteSpace(query3.Statement))
                                        {
                                            foreach (var i in ctx.DbContext.GetReferences<CourseCustomDiscount>(query3, ctx.Variables, ctx.Parameters))
                                            {
                                                if (dc.TryGetValue(i.Key, out var c))
                                                {
                                                    c.CourseCustomDiscounts = i.Value;
                                                }
                                            }
                                        }
                                    }
                                    watch.Measure("SubModule-07-CourseDiscounts", true);

                                    // Variations for sub-module courses are loaded separately,
                                    // using the sub-module dictionary instead of the main courses.
                                    LoadVariations(ctx, dc);
                                    watch.Measure("SubModule-04-CourseVariations", true);

                                    var courseOptionalItemsQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseOptionalItems");

                                    if (courseOptionalItemsQuery != null && !string.IsNullOrWhiteSpace(courseOptionalItemsQuery.Statement))
                                    {
                                        foreach (var i in ctx.DbContext.GetReferences<CourseOptionalItem>(courseOptionalItemsQuery, ctx.Variables, ctx.Parameters))
                                        {
                                            if (dc.TryGetValue(i.Key, out var c))
                                            {
                                                c.OptionalItems = i.Value;
                                            }
                                        }
                                    }
                                    watch.Measure("SubModule-08-CourseOptionalItems", true);

                                    // A configured DynamicContent query takes precedence; only
                                    // when it is missing or blank are dynamic fields loaded
                                    // through LoadDynamicFields instead.
                                    var dynamicContentQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "DynamicContent");

                                    if (dynamicContentQuery != null && !dynamicContentQuery.Statement.IsNullOrEmpty())
                                    {
                                        var dynamicSql = ctx.Variables.Eval(dynamicContentQuery.Statement);
                                        foreach (var record in ctx.DbContext.DynamicQuery(dynamicSql, ctx.Parameters))
                                        {
                                            // Records are matched by their courseId column
                                            // converted to text; records without it, or for
                                            // courses outside dc, are ignored, and a second record
                                            // for the same course replaces the first.
                                            if (record.TryGetValue("courseId", out var cId))
                                            {
                                                var courseId = cId.ToString();
                                                if (!courseId.IsNullOrEmpty() && dc.TryGetValue(courseId, out var c))
                                                    c.DynamicData = record;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        LoadDynamicFields(ctx, dc);
                                    }
                                    watch.Measure("SubModule-09-DynamicContent", true);

                                    // Online access data is attached from the first row per
                                    // course, subject to the version check below.
                                    var onlineAccessQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "OnlineAccess");
                                    if (onlineAccessQuery != null && !string.IsNullOrWhiteSpace(onlineAccessQuery.Statement))
                                    {
                                        //Default Privoria/Lissy query for CourseOnlineAccess intentionally returns columns instead of filling the Class model.
                                        //We added MinDbVersionRequirement exemptions for support of both versions with a single query
                                        if (!onlineAccessQuery.IsCustom && !HasMinDbVersion(s_privoria42079, s_privoria50211, null))
                                        {
                                            // A non-custom template on a database below either
                                            // minimum version is skipped with a warning, leaving
                                            // OnlineAccess unset; a custom template always runs.
                                            s_log.Warn($"Course online access query requires PrivoriaSQL version 4.20.79 / 5.2.11 => Skip.");
                                        }
                                        else
                                        {
                                            foreach (var i in ctx.DbContext.GetReferences<CourseOnlineAccessData>(onlineAccessQuery, ctx.Variables, ctx.Parameters))
                                            {
                                                if (dc.TryGetValue(i.Key, out var c))
                                                {
                                                    c.OnlineAccess = i.Value.FirstOrDefault();
                                                }
                                            }
                                        }
                                    }
                                    watch.Measure("SubModule-10-OnlineAccess", true);
                                }
                            }
                        }

                        // Always reached when the SubModule key exists, even when the pass did
                        // nothing, so the date, lecturer and later queries below select the main
                        // courses again.
                        ctx.Variables["CourseId"] = courseIdValue;
                        ctx.Variables["SubModuleQuery"] = "0";
                    }

                    // The hash is taken here, after fees, variations and sub-modules are attached
                    // but before dates, lecturers and the later lists, so it reflects only what
                    // CourseDetails.GetHashCode reads at this point.
                    foreach (var course in ctx.Courses.Values)
                    {
                        course.HashCode = course.GetHashCode();
                    }
                }
                
                // Dates are loaded in every case, including core-only runs and caller-supplied
                // courses.
                var cdateQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseDates");

                foreach (var i in ctx.DbContext.GetReferences<CourseDate>(cdateQuery, ctx.Variables, ctx.Parameters))
                {
                    if (ctx.Courses.ContainsKey(i.Key))
                    {
                        var c = ctx.Courses[i.Key];
                        c.Dates = i.Value;
                        c.DateCount = c.Dates.Count;
                    }
                }
                watch.Measure("CourseDates", true);

                // Starts as an empty lookup, so when the qualification template is blank the
                // Contains check below is always false and no qualifications are set.
                var lecturerQualifications = EmptyLookup<GlobalId, LecturerQualification>.Instance;
                var lecturerQualificationQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseLecturersQualifications");
                if (!lecturerQualificationQuery.Statement.IsNullOrEmptyAfterTrim())
                {
                    var query3 = ctx.Variables.Eval(lecturerQualificationQuery.Statement);
                    // Keys are built as GlobalId values from the vendor id, the lecturer type and
                    // the raw lecturer id, in the same form as lect.Id, so the lookup can be
                    // probed with it directly.
                    lecturerQualifications = ctx.DbContext.Connection.SqlList<LecturerQualification>(query3, ctx.Parameters).ToLookup(x => new GlobalId(State.VendorId, GlobalId.LecturerType, x.LecturerId));
                }

                var lecturerQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseLecturers");
                // Lecturers are loaded in every case, like dates.
                foreach (var i in ctx.DbContext.GetReferences<CourseLecturer>(lecturerQuery, ctx.Variables, ctx.Parameters))
                {
                    if (ctx.Courses.ContainsKey(i.Key))
                    {
                        var c = ctx.Courses[i.Key];
                        c.Lecturers = i.Value;
                        foreach (var lect in c.Lecturers)
                        {
                            // Street text is parsed first; qualifications are then attached only
                            // when the lookup has entries for this lecturer, each converted to the
                            // Qualification model.
                            lect.ParseStreet();

                            if (lecturerQualifications.Contains(lect.Id))
                            {
                                lect.Qualifications = lecturerQualifications[lect.Id].Select(x => x.ConvertTo<Qualification>()).ToList();
                            }
                        }
                    }
                }
                watch.Measure("CourseLecturers", true);

                // Everything in this block is skipped when only core data is requested; core runs
                // carry only base data, dates and lecturers.
                if (!ctx.OnlyCoreData)
                {
                    var coursePaymentSchedulesQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CoursePaymentSchedules");
                    if (coursePaymentSchedulesQuery != null && !coursePaymentSchedulesQuery.Statement.IsNullOrEmpty())
                    {
                        foreach (var i in ctx.DbContext.GetReferences<AlternateCourseFee>(coursePaymentSchedulesQuery, ctx.Variables, ctx.Parameters))
                        {
                            if (ctx.Courses.ContainsKey(i.Key))
                            {
                                var course = ctx.Courses[i.Key];
                                // Same grouping as in the sub-module pass: one fee group per
                                // payment schedule, with fees summed and name and condition taken
                                // from the first row.
                                course.AlternateFeeGroups = i.Value.GroupBy(x => x.PaymentScheduleId).Select(x => new AlternateFeeGroup()
                                {
                                    CourseId = course.CourseId,
                                    Id = x.Key,
                                    Name = x.First().PaymentScheduleName,
                                    RegularFee = x.Sum(y => y.RegularFee),
                                    Condition = x.First().Condition,
                                    Fees = x.ToList()
                                }).ToList();
                            }
                        }
                    }

                    watch.Measure("CoursePaymentSchedules", true);

                    var courseVenuesQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseVenues");
                    foreach (var i in ctx.DbContext.GetReferences<CourseVenue>(courseVenuesQuery, ctx.Variables, ctx.Parameters))
                    {
                        // Venue street text is parsed right after the venues are attached.
                        if (ctx.Courses.TryGetValue(i.Key, out var c))
                        {
                            c.Venues = i.Value;
                            foreach (var venue in c.Venues)
                            {
                                venue.ParseStreet();
                            }
                        }
                    }
                    watch.Measure("CourseVenues", true);

                    var categoryQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseCategories");
                    foreach (var i in ctx.DbContext.GetReferences<CourseCategory>(categoryQuery, ctx.Variables, ctx.Parameters))
                    {
                        if (ctx.Courses.ContainsKey(i.Key))
                        {
                            // Only non-empty category ids are kept; a course with no rows keeps
                            // its previous CategoryIds.
                            ctx.Courses[i.Key].CategoryIds = i.Value.Where(x => !x.Id.IsNullOrEmpty()).Select(x => x.Id).ToList();
                        }
                    }
                    watch.Measure("CourseCategories", true);

                    var courseCategoriesQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CoursePortalCategories");
                    if (courseCategoriesQuery != null && !courseCategoriesQuery.Statement.IsNullOrEmpty())
                    {
                        foreach (var i in ctx.DbContext.GetReferences<CourseCategory>(courseCategoriesQuery, ctx.Variables, ctx.Parameters))
                        {
                            if (ctx.Courses.ContainsKey(i.Key))
                            {
                                // Portal categories follow the same rule as regular categories but
                                // fill a separate list; the step is skipped when the template is
                                // blank.
                                ctx.Courses[i.Key].PortalCategoryIds = i.Value.Where(x => !x.Id.IsNullOrEmpty()).Select(x => x.Id).ToList();
                            }
                        }
                    }
                    watch.Measure("CourseCategories", true);

                    var targetGroupQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseTargetGroups");
                    if (targetGroupQuery != null && !targetGroupQuery.Statement.IsNullOrEmpty())
                    {
                        foreach (var i in ctx.DbContext.GetReferences<CourseTargetGroups>(targetGroupQuery, ctx.Variables, ctx.Parameters))
                        {
                            if (ctx.Courses.ContainsKey(i.Key))
                            {
                                ctx.Courses[i.Key].TargetGroups = i.Value.Select(x => x.Name).ToList();
                            }
                        }
                    }
                    watch.Measure("CourseTargetGroups", true);

                    var tagsQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseTags");
                    if (tagsQuery != null && !tagsQuery.Statement.IsNullOrEmpty())
                    {
                        foreach (var i in ctx.DbContext.GetReferences<CourseTags>(tagsQuery, ctx.Variables, ctx.Parameters))
                        {
                            if (ctx.Courses.ContainsKey(i.Key))
                            {
                                // Tag names pass through EscapeTag before they are stored; the
                                // cooperation step below can later append more tags to this list.
                                ctx.Courses[i.Key].Tags = i.Value.Select(x => x.Name.EscapeTag()).ToList();
                            }
                        }
                    }
                    watch.Measure("CourseTags", true);

                    var courseSearchItemsQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseSearchItems");
                    if (courseSearchItemsQuery != null && !courseSearchItemsQuery.Statement.IsNullOrEmpty())
                    {
                        foreach (var i in ctx.DbContext.GetReferences<CourseSearchItem>(courseSearchItemsQuery, ctx.Variables, ctx.Parameters))
                        {
                            if (ctx.Courses.ContainsKey(i.Key))
                            {
                                // Search item names that are empty or only whitespace are dropped.
                                ctx.Courses[i.Key].SearchItems = i.Value.Select(x => x.Name).Where(x => !x.IsNullOrEmptyAfterTrim()).ToList();
                            }
                        }
                    }
                    watch.Measure("CourseSearchItems", true);

                    var courseAlternativesQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseAlternatives");
                    if (courseAlternativesQuery != null && !courseAlternativesQuery.Statement.IsNullOrEmpty())
                    {
                        foreach (var i in ctx.DbContext.GetReferences<CourseAlternatives>(courseAlternativesQuery, ctx.Variables, ctx.Parameters))
                        {
                            if (ctx.Courses.ContainsKey(i.Key))
                            {
                                // Alternative course ids are turned into global ids through
                                // State.GlobalizeCourseId, matching the form used elsewhere for
                                // course references.
                                ctx.Courses[i.Key].CourseAlternatives = i.Value.Select(x => State.GlobalizeCourseId(x.AlternativeId)).ToList();
                            }
                        }
                    }
                    watch.Measure("CourseAlternatives", true);

                    var courseDocumentsQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseDocuments");
                    if (courseDocumentsQuery != null && !courseDocumentsQuery.Statement.IsNullOrEmpty())
                    {
                        foreach (var i in ctx.DbContext.GetReferences<Document>(courseDocumentsQuery, ctx.Variables, ctx.Parameters))
                        {
                            if (ctx.Courses.ContainsKey(i.Key))
                            {
                                var course = ctx.Courses[i.Key];
                                course.Documents = i.Value;
                            }
                        }
                    }
                    watch.Measure("CourseDocuments", true);

                    // As in the sub-module pass, discounts depend on the booking option as well as
                    // on a non-blank template.
                    if (ConfigurationManager.Settings.BookingOptions.EnableCourseSpecificDiscounts)
                    {
                        var query3 = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseDiscounts");
                        if (query3 != null && !query3.Statement.IsNullOrEmpty())
                        {
                            foreach (var i in ctx.DbContext.GetReferences<CourseCustomDiscount>(query3, ctx.Variables, ctx.Parameters))
                            {
                                if (ctx.Courses.ContainsKey(i.Key))
                                {
                                    ctx.Courses[i.Key].CourseCustomDiscounts = i.Value;
                                }
                            }
                        }
                    }
                    watch.Measure("CourseDiscounts", true);

                    var courseOptionalItemsQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseOptionalItems");
                    if (courseOptionalItemsQuery != null && !courseOptionalItemsQuery.Statement.IsNullOrEmpty())
                    {
                        foreach (var i in ctx.DbContext.GetReferences<CourseOptionalItem>(courseOptionalItemsQuery, ctx.Variables, ctx.Parameters))
                        {
                            if (ctx.Courses.ContainsKey(i.Key))
                            {
                                ctx.Courses[i.Key].OptionalItems = i.Value;
                            }
                        }
                    }
                    watch.Measure("CourseOptionalItems", true);

                    var courseValidationOptionsQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseValidationOptions");
                    if (courseValidationOptionsQuery != null && !courseValidationOptionsQuery.Statement.IsNullOrEmpty())
                    {
                        foreach (var i in ctx.DbContext.GetReferences<CourseValidationOptions>(courseValidationOptionsQuery, ctx.Variables, ctx.Parameters))
                        {
                            if (ctx.Courses.ContainsKey(i.Key))
                            {
                                // Only the ValidationOption value of each row is kept.
                                ctx.Courses[i.Key].CourseValidationOptions = i.Value.Select(v => v.ValidationOption).ToList();
                            }
                        }
                    }
                    watch.Measure("CourseValidationOptions", true);

                    var coursePromotionsQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CoursePromotions");
                    if (coursePromotionsQuery != null && !coursePromotionsQuery.Statement.IsNullOrEmpty())
                    {
                        foreach (var i in ctx.DbContext.GetReferences<CoursePromotion>(coursePromotionsQuery, ctx.Variables, ctx.Parameters))
                        {
                            if (ctx.Courses.ContainsKey(i.Key))
                            {
                                ctx.Courses[i.Key].Promotions = i.Value;
                            }
                        }
                   }
                    watch.Measure("CoursePromotions", true);

                    var onlineAccessQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "OnlineAccess");

                    // Same version rule as in the sub-module pass: non-custom templates need the
                    // minimum DB version, custom ones always run, and only the first row per
                    // course is used.
                    if (onlineAccessQuery != null && !string.IsNullOrWhiteSpace(onlineAccessQuery.Statement))
                    {
                        //Default Privoria/Lissy query for CourseOnlineAccess intentionally returns columns instead of filling the Class model.
                        //We added MinDbVersionRequirement exemptions for support of both versions with a single query
                        if (!onlineAccessQuery.IsCustom && !HasMinDbVersion(s_privoria42079, s_privoria50211, null))
                        {
                            s_log.Warn($"Course online access query requires PrivoriaSQL version 4.20.79 / 5.2.11 => Skip.");
                        }
                        else
                        {
                            foreach (var i in ctx.DbContext.GetReferences<CourseOnlineAccessData>(onlineAccessQuery, ctx.Variables, ctx.Parameters))
                            {
                                if (ctx.Courses.TryGetValue(i.Key, out var c))
                                {
                                    c.OnlineAccess = i.Value.FirstOrDefault();
                                }
                            }
                        }
                    }

                    watch.Measure("OnlineAccess", true);

                    var reportConstraintsQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "ReportConstraints");

                    if (reportConstraintsQuery != null && !reportConstraintsQuery.Statement.IsNullOrEmpty())
                    {
                        foreach (var r in ctx.DbContext.GetReferences<CourseReportConstraint>(reportConstraintsQuery, ctx.Variables, ctx.Parameters))
                        {
                            if (ctx.Courses.ContainsKey(r.Key))
                            {
                                ctx.Courses[r.Key].ReportConstraints = r.Value;
                            }
                        }
                    }
                    watch.Measure("ReportConstraints", true);

                    var dynamicContentQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "DynamicContent");

                    // Same precedence as in the sub-module pass: a configured DynamicContent query
                    // wins, otherwise LoadDynamicFields fills the data; records are matched by
                    // their courseId column as text.
                    if (dynamicContentQuery != null && !dynamicContentQuery.Statement.IsNullOrEmpty())
                    {
                        var query = ctx.Variables.Eval(dynamicContentQuery.Statement);
                        foreach (var record in ctx.DbContext.DynamicQuery(query, ctx.Parameters))
                        {
                            if (record.TryGetValue("courseId", out var cId))
                            {
                                var courseId = cId.ToString();
                                if (!courseId.IsNullOrEmpty() && ctx.Courses.TryGetValue(courseId, out var c))
                                    c.DynamicData = record;
                            }
                        }
                    }
                    else
                    {
                        LoadDynamicFields(ctx, ctx.Courses);
                    }
                    watch.Measure("DynamicContent", true);

                    // Localized contents are read only when the export option enables them and the
                    // template is non-blank.
                    if (ConfigurationManager.Settings.ExportOptions.ExportLocalizedContents)
                    {
                        var localizedContentsQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "LocalizedContents");

                        if (localizedContentsQuery != null && !localizedContentsQuery.Statement.IsNullOrEmpty())
                        {
                            foreach (var i in ctx.DbContext.GetReferences<LocalizedContents>(localizedContentsQuery, ctx.Variables, ctx.Parameters))
                            {
                                if (!i.Value.IsNullOrEmpty() && ctx.Courses.ContainsKey(i.Key))
                                {
                                    var c = ctx.Courses[i.Key];
                                    // Entries are keyed by language id, and only courses with at
                                    // least one row get this dictionary.
                                    c.LocalizedContents = i.Value.ToSafeDictionary(x => x.LangId);
                                    if (!c.LocalizedContents.IsNullOrEmpty())
                                    {
                                        c.LocalizedContents.ExecAll(x =>
                                            {
                                                // A per-language setting from the database wins;
                                                // only languages without one inherit the global
                                                // RemoveUnlocalizedContents option.
                                                if (!x.Value.RemoveUnlocalizedContents.HasValue)
                                                    x.Value.RemoveUnlocalizedContents = ConfigurationManager.Settings.ExportOptions.RemoveUnlocalizedContents;
                                            }
                                        );
                                    }
                                }
                            }
                        }
                    }
                    watch.Measure("LocalizedContents", true);

                    // For this target type, the select is built from the CourseRequestLog model
                    // and restricted by a where clause on the CourseId placeholder. Eval replaces
                    // the placeholder, so the current course selection is used. Only the first log
                    // row per course sets CourseRequest.
                    if (ConfigurationManager.Settings.TargetSystemOptions.TargetType == TargetSystemEnum.LISSY)
                    {
                        var query = ctx.Variables.Eval($"{ctx.DbContext.Connection.From<CourseRequestLog>().ToSelectStatement()} where courseId in (@CourseId)");
                        foreach (var g in ctx.DbContext.Connection.SqlList<CourseRequestLog>(query.Trim(), ctx.Parameters).GroupBy(x => x.CourseId))
                        {
                            if (!g.IsNullOrEmpty() && ctx.Courses.ContainsKey(g.Key))
                                ctx.Courses[g.Key].CourseRequest = (g.First()).RequestedCourse;
                        }
                    }

                    var courseStaffersQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseStaffers");
                    if (courseStaffersQuery != null && !courseStaffersQuery.Statement.IsNullOrEmpty())
                    {
                        foreach (var i in ctx.DbContext.GetReferences<CourseStaffer>(courseStaffersQuery, ctx.Variables, ctx.Parameters))
                        {
                            if (ctx.Courses.ContainsKey(i.Key))
                            {
                                ctx.Courses[i.Key].Staffers = i.Value;
                            }
                        }
                    }
                    watch.Measure("CourseStaffers", true);

                    // The callback sees the fully loaded context and can add or change data before
                    // the cooperation step; it is never called on the core-only path.
                    if (customQueries != null)
                        customQueries.Invoke(ctx);
                    watch.Measure("Custom queries", true);

                    //V2G cooperation
                    if (ConfigurationManager.Settings.ExportOptions.EnableV2GCooperation)
                    {
                        // Cooperation records determine each course's role; only the first record
                        // per course is considered.
                        var coopQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseCooperations");
                        if (coopQuery != null && !coopQuery.Statement.IsNullOrEmpty())
                        {
                            //Set CooperationStatus and CourseHash properties of all courses by checking the cooperation records
                            foreach (var i in ctx.DbContext.GetReferences<CourseCooperation>(coopQuery, ctx.Variables, ctx.Parameters))
                            {
                                if (ctx.Courses.ContainsKey(i.Key))
                                {
                                    var course = ctx.Courses[i.Key];
                                    var coop = i.Value.FirstOrDefault();

                                    if (coop != null)
                                    {
                                        // Active cooperation with a positive master vendor id
                                        // decides between master and slave by comparing that id,
                                        // as text, with this installation's VendorId.
                                        if (coop.CooperationStatus == CooperationStatus.Active && coop.MasterVendorId > 0)
                                        {
                                            //Course is part of cooperation and has a valid MasterVendorId (>0)

                                            if (coop.MasterVendorId.ToString() == State.VendorId)
                                            {
                                                //Cooperation is hosted on this installation => set cooperation specific properties
                                                course.CooperationStatus = CooperationStatus.Master;
                                                // On the master side the current cooperation hash is
                                                // compared with the stored one. When a stored hash
                                                // exists and differs, the new hash is written to the
                                                // CooperationCourse row for this course and the
                                                // course is flagged as changed. A missing stored
                                                // hash writes nothing.
                                                var chash = course.GetCoopHashCode();
                                                if (coop.HashCode.HasValue && coop.HashCode.Value != chash)
                                                {
                                                    ctx.DbContext.Connection.UpdateOnly(new CooperationCourse { CourseHash = chash }, p => new { p.CourseHash }, cc => cc.CourseId == course.CourseId);
                                                    course.HasCooperationCourseChanges = true;
                                                }
                                            }
                                            else if (coop.MasterVendorId.ToString() != State.VendorId)
                                            {
                                                //Cooperation is hosted on other installation => set cooperation specific properties
                                                course.CooperationStatus = CooperationStatus.Slave;
                                                // On the slave side the master's course id is parsed
                                                // into a GlobalId so the course can refer back to
                                                // the master record.
                                                course.CooperationMasterCourseId = GlobalId.Parse(coop.MasterCourseId);
                                            }
                                        }
                                        else
                                        {
                                            //Course is part of cooperation but either deactivated or has no valid MasterVendorId (=0 e.g. admin has stopped the cooperation on master installation)
                                            course.CooperationStatus = coop.CooperationStatus;
                                        }
                                    }
                                }
                            }
                        }
                        // Within the cooperation step, each course that has online access data
                        // gets it serialized to JSON and encrypted into DynamicData under
                        // OnlineAccess_crypt. DynamicData is created when missing, and an existing
                        // entry under that key is left untouched.
                        if (ctx.Courses.Any(c => c.Value.OnlineAccess != null))
                        {
                            foreach (var c in ctx.Courses.Where(c => c.Value.OnlineAccess != null))
                            {
                                var onlineAccess = c.Value.OnlineAccess.ToJson();
                                if (c.Value.DynamicData == null)
                                    c.Value.DynamicData = new Dictionary<string, object>();
                                if (!c.Value.DynamicData.ContainsKey("OnlineAccess_crypt"))
                                    c.Value.DynamicData.Add("OnlineAccess_crypt", onlineAccess.EncryptString());
                            }

                        }
                        // Cooperation tags are appended to the tags already loaded, creating the
                        // list when a course has none, so regular and cooperation tags end up
                        // together.
                        var coopTagQuery = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseCooperationsTags");
                        if (coopTagQuery != null && !string.IsNullOrWhiteSpace(coopTagQuery.Statement))
                        {
                            //Course Tags
                            foreach (var i in ctx.DbContext.GetReferences<CourseTags>(coopTagQuery, ctx.Variables, ctx.Parameters))
                            {
                                if (ctx.Courses.ContainsKey(i.Key))
                                {
                                    var course = ctx.Courses[i.Key];
                                    if (course.Tags == null)
                                        course.Tags = new List<string>();
                                    course.Tags.AddRange(i.Value.Select(x => x.Name.EscapeTag()));
                                }
                            }
                        }
                        watch.Measure("CourseCooperationsTags", true);
                    }

                }

                // Both scripts are fetched once and handed to the post-processing of every course.
                var preProcessor = ConfigurationManager.GetCompiledScript<ICustomCourseProcessor>("01-CoursePre");
                var postProcessor = ConfigurationManager.GetCompiledScript<ICustomCourseProcessor>("02-CoursePost");

                foreach (var c in ctx.Courses.Values)
                {
                    // Taxes are resolved for the course's own fees and for every fee inside its
                    // alternate fee groups; null collections are treated as empty.
                    foreach (var fee in c.Fees.Safe().Union(c.AlternateFeeGroups.Safe().SelectMany(fg => fg.Fees.Safe())))
                    {
                        if (!string.IsNullOrWhiteSpace(fee.TaxRateId))
                        {
                            // The tax rate is looked up as of the course start date, or today when
                            // the course has no start date; only a positive percentage is applied.
                            if (TaxRateRepository.TryGetById(ctx.DbContext, fee.TaxRateId, c.StartDate.GetValueOrDefault(DateTime.Today), out var r) && r.Percentage > 0)
                            {
                                // A percentage already on the fee is kept, but the tax name is
                                // always taken from the rate.
                                if (!fee.TaxPercentage.HasValue)
                                    fee.TaxPercentage = r.Percentage;
                                fee.TaxName = r.Name;
                            }
                        }
                    }

                    // Included taxes are computed only from the course's own fees, only when at
                    // least one of them has a positive tax percentage, and only when fee
                    // recomputation is enabled or unset.
                    if (c.Fees.Safe().Any(x => x.TaxPercentage > 0))
                    {
                        if (ConfigurationManager.Settings.ExportOptions.RecomputeCourseFees ?? true)
                            c.RegularFeeIncludedTaxes = c.Fees.ComputeIncludedTaxes(true).Round();
                    }

                    // Runs after all data, including taxes, is attached, so the pre and post
                    // scripts see the complete course.
                    PostProcessCourseDetails(c, ctx.ExplainStatus, preProcessor, postProcessor, ctx.StatusProcessingOptions);

                    // Full exports mark every course as unchanged and Immediate exports mark every
                    // course as inserted. Diff, Api and Slave keep the value already present,
                    // which for Diff comes from the change-action query above.
                    switch (ctx.ExportType)
                    {
                        case ExportType.Full:
                            c.DbChangeAction = DbChangeAction.none;
                            break;
                        case ExportType.Diff:
                            break;
                        case ExportType.Api:
                            break;
                        case ExportType.Immediate:
                            c.DbChangeAction = DbChangeAction.inserted;
                            break;
                        case ExportType.Slave:
                            break;
                    }
                }
                watch.Measure("InCode-PostProcessing", true);
                // The returned dictionary is ctx.Courses itself, so later changes by the caller
                // are visible through the context too.
                return ctx.Courses;
            }
        }
    }
}
