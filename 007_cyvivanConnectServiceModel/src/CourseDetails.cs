using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using cyvivan.Connect.ServiceModel.Extensions;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Details of a course
    /// </summary>
    [DataContract]
    public class CourseDetails : CourseSummary, ITrackChanges, ICourseHashInfo
    {
        /// <summary>
        /// Number of course dates
        /// </summary>
        [ApiMember(Name = "DateCount", DataType = "int", IsRequired = false, Description = "Number of course dates")]
        [DataMember]
        public int DateCount { get; set; }

        /// <summary>
        /// Unit count
        /// </summary>
        [ApiMember(Name = "UnitCount", DataType = "double?", IsRequired = false, Description = "Unit count")]
        [DataMember]
        public double? UnitCount { get; set; }

        /// <summary>
        /// Additional note for course dates
        /// </summary>
        [ApiMember(Name = "SupplementaryDatesText", DataType = "string", IsRequired = false, Description = "Additional note for course dates")]
        [DataMember]
        public string SupplementaryDatesText { get; set; }

        /// <summary>
        /// Custom date text. Overrides of all other entries.
        /// </summary>
        [ApiMember(Name = "CustomDatesText", DataType = "string", IsRequired = false, Description = "Custom date text. Overrides of all other entries.")]
        [DataMember]
        public string CustomDatesText { get; set; }


        /// <summary>
        /// Course duration, like 4x
        /// </summary>
        [ApiMember(Name = "Duration", DataType = "string", IsRequired = false, Description = "Course duration, like 4x")]
        [DataMember]
        public string Duration { get; set; }

        /// <summary>
        /// Additional note for course fees.
        /// </summary>
        [ApiMember(Name = "SupplementaryFeeText", DataType = "string", IsRequired = false, Description = "Additional note for course fees.")]
        [DataMember]
        public string SupplementaryFeeText { get; set; }

        /// <summary>
        /// Custom note for course fees. Overrides all other entries.
        /// </summary>
        [ApiMember(Name = "CustomFeeText", DataType = "string", IsRequired = false, Description = "Custom note for course fees. Overrides all other entries.")]
        [DataMember]
        public string CustomFeeText { get; set; }

        /// <summary>
        /// Which mode to use to evaluate discount expiration? (Evaluate coupon expiration at course start or at registration date.) 
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DiscountEvalDateMode", IsRequired = false, Description = "Which mode to use to evaluate discount expiration? (Evaluate coupon expiration at course start or at registration date.)", DataType = "DiscountEvalDateMode?")]
        public DiscountMode DiscountEvalDateMode { get; set; }

        /// <summary>
        /// Which mode to use to evaluate alternative fee group precedene? 
        /// </summary>
        [DataMember]
        [ApiMember(Name = "AltFeeGroupPrecedence", IsRequired = false, Description = "Which mode to use to evaluate discount expiration? (Evaluate coupon expiration at course start or at registration date.)", DataType = "AltFeeGroupPrecedence")]
        public AlternateFeesPrecedenceMode? AlternateFeesPrecedenceMode { get; set; }

        /// <summary>
        /// Delay payment reminder (=Mahnung) till given date
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DelayPaymentReminderTill", IsRequired = true, Description = "Delay payment reminder (=Mahnung) till given date", DataType = "DateTime?")]
        public DateTime? DelayPaymentReminderTill { get; set; }

        /// <summary>
        /// Delay payment reminder (=Mahnung) for companies till given date
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DelayPaymentReminderTillCompany", IsRequired = true, Description = "Delay payment reminder (=Mahnung) for companies till given date", DataType = "DateTime?")]
        public DateTime? DelayPaymentReminderTillCompany { get; set; }

        /// <summary>
        /// Included taxes of regular course fees
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RegularFeeIncludedTaxes", IsRequired = false, Description = "Included taxes of regular course fees", DataType = "List of included taxes")]
        public List<IncludedTaxesInfo> RegularFeeIncludedTaxes { get; set; }

        /// <summary>
        /// article presentartion
        /// </summary>
        [ApiMember(Name = "ArticlePresentation", DataType = "string", IsRequired = false, Description = "article presentartion")]
        [DataMember]
        public string ArticlePresentation { get; set; }

        /// <summary>
        /// Additional note
        /// </summary>
        [ApiMember(Name = "ExtraNote", DataType = "string", IsRequired = false, Description = "Additional note")]
        [DataMember]
        public string ExtraNote { get; set; }

        /// <summary>
        /// Course Type
        /// </summary>
        [ApiMember(Name = "Kind", DataType = "string", IsRequired = false, Description = "Course Type")]
        [DataMember]
        public string Kind { get; set; }

        /// <summary>
        /// Execution Type
        /// </summary>
        [ApiMember(Name = "ExecutionType", DataType = "CourseExecutionType", IsRequired = false, Description = "Execution Type")]
        [DataMember]
        public CourseExecutionType ExecutionType { get; set; }

        /// <summary>
        /// Material / bring
        /// </summary>
        [ApiMember(Name = "Material", DataType = "string", IsRequired = false, Description = "Material / bring")]
        [DataMember]
        public string Material { get; set; }

        /// <summary>
        /// Note for additional target group information
        /// </summary>
        [ApiMember(Name = "TargetGroupNote", DataType = "string", IsRequired = false, Description = "Note for additional target group information")]
        [DataMember]
        public string TargetGroupNote { get; set; }

        /// <summary>
        /// Requirements
        /// </summary>
        [ApiMember(Name = "Requirements", DataType = "string", IsRequired = false, Description = "Requirements")]
        [DataMember]
        public string Requirements { get; set; }

        /// <summary>
        /// Payment At Location
        /// </summary>
        [ApiMember(Name = "PaymentAtLocation", DataType = "string", IsRequired = false, Description = "Payment At Location")]
        [DataMember]
        public string PaymentAtLocation { get; set; }

        /// <summary>
        /// Cached search item text
        /// </summary>
        [IgnoreDataMember]
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used for lucene index")]
        public string SearchItemText { get; set; }

        /// <summary>
        /// Customize sort order in API 
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CustomSortOrder", IsRequired = true, Description = "Customize sort order in API", DataType = "string")]
        public string CustomSortOrder { get; set; }

        /// <summary>
        /// A field used for aggregations like month of begin dat
        /// </summary>
        [ApiMember(Name = "CustomAggregation1", DataType = "string", IsRequired = false, Description = "A field used for aggregations like month of begin dat")]
        [DataMember]
        public string CustomAggregation1 { get; set; }

        /// <summary>
        /// A field used for aggregations like month of begin dat
        /// </summary>
        [ApiMember(Name = "CustomAggregation2", DataType = "string", IsRequired = false, Description = "A field used for aggregations like month of begin dat")]
        [DataMember]
        public string CustomAggregation2 { get; set; }

        /// <summary>
        /// A field used for aggregations like month of begin dat
        /// </summary>
        [ApiMember(Name = "CustomAggregation3", DataType = "string", IsRequired = false, Description = "A field used for aggregations like month of begin dat")]
        [DataMember]
        public string CustomAggregation3 { get; set; }

        /// <summary>
        /// Both ids are declared with the API data type "string", but the property type is
        /// GlobalId.
        /// </summary>
        [ApiMember(Name = "PredecessorId", DataType = "string", IsRequired = false, Description = "")]
        [DataMember]
        public GlobalId PredecessorId { get; set; }

        /// <summary>
        /// SuccessorId is a GlobalId reference. Clone shares it with the copy.
        /// </summary>
        [ApiMember(Name = "SuccessorId", DataType = "string", IsRequired = false, Description = "")]
        [DataMember]
        public GlobalId SuccessorId { get; set; }

        /// <summary>
        /// Is new course?
        /// </summary>
        [ApiMember(Name = "IsNew", DataType = "bool", IsRequired = false, Description = "Is new course?")]
        [DataMember]
        public bool IsNew { get; set; }

        /// <summary>
        /// Theme code (dvv)
        /// </summary>
        [ApiMember(Name = "DvvThemeCode", DataType = "string", IsRequired = false, Description = "Theme code (dvv)")]
        [DataMember]
        public string DvvThemeCode { get; set; }

        /// <summary>
        /// Alternative text for the lecturer
        /// </summary>
        [ApiMember(Name = "CustomLecturerText", DataType = "string", IsRequired = false, Description = "Alternative text for the lecturer")]
        [DataMember]
        public string CustomLecturerText { get; set; }

        /// <summary>
        /// Additional lecturer information
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SupplementaryLecturerText", IsRequired = true, Description = "Additional lecturer information", DataType = "string")]
        public string SupplementaryLecturerText { get; set; }

        /// <summary>
        /// Dynamic fields for extra content. 
        /// </summary>
        [DataMember]
        [XmlIgnore]
        [ApiMember(Name = "DynamicData", IsRequired = false, Description = "Dynamic fields for extra content.", DataType = "IDictionary<string, object>")]
        public IDictionary<string, object> DynamicData { get; set; }

        /// <summary>
        /// Dynamic fields for extra content in MAILS. 
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        [ApiMember(Name = "MailDynamicData", IsRequired = false, Description = "Dynamic fields for extra content in MAILS.", DataType = "IDictionary<string, object>")]
        public IDictionary<string, object> MailDynamicData { get; set; }

        /// <summary>
        /// Id of staffer in charge
        /// </summary>
        [ApiMember(Name = "Staffer", DataType = "string", IsRequired = false, Description = "Id of staffer in charge")]
        [DataMember]
        public string Staffer { get; set; }

        /// <summary>
        /// Id of organizing entity
        /// </summary>
        [DataMember]
        [ApiMember(Name = "OrganizerId", IsRequired = true, Description = "Id of organizing entity", DataType = "GlobalId")]
        public GlobalId OrganizerId { get; set; }

        ///// Marker which organizer type is responsible
        [IgnoreDataMember]
        public string OrganizerTypeCode { get; set; }

        /// <summary>
        /// MaxQuantity is an int, so when it is not set it defaults to 0 rather than null.
        /// </summary>
        [ApiMember(Name = "MaxQuantity", DataType = "int", IsRequired = false, Description = "")]
        [DataMember]
        public int MaxQuantity { get; set; }

        /// <summary>
        /// BookingNote is free text for booking.
        /// </summary>
        [ApiMember(Name = "BookingNote", DataType = "string", IsRequired = false, Description = "")]
        [DataMember]
        public string BookingNote { get; set; }

        /// <summary>
        /// This is a plain bool, defaulting to false, and it is kept separate from MinAge and
        /// MaxAge. This class does not enforce any consistency between the flag and the two age
        /// values.
        /// </summary>
        [ApiMember(Name = "HasAgeRestriction", DataType = "bool", IsRequired = false, Description = "")]
        [DataMember]
        public bool HasAgeRestriction { get; set; }

        /// <summary>
        /// MinAge is nullable; null means no lower bound value has been given. Whether it counts in
        /// years or months depends on UnitOfAge.
        /// </summary>
        [ApiMember(Name = "MinAge", DataType = "double?", IsRequired = false, Description = "")]
        [DataMember]
        public double? MinAge { get; set; }

        /// <summary>
        /// MaxAge is nullable in the same way as MinAge and uses the same UnitOfAge.
        /// </summary>
        [ApiMember(Name = "MaxAge", DataType = "double?", IsRequired = false, Description = "")]
        [DataMember]
        public double? MaxAge { get; set; }

        /// <summary>
        /// Unit of age: years/months
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UnitOfAge", IsRequired = false, Description = "Unit of age: years/months", DataType = "UnitOfAge")]
        public UnitOfAge? UnitOfAge { get; set; }

        /// <summary>
        /// ExternalUrl is free text; its format is not checked here.
        /// </summary>
        [ApiMember(Name = "ExternalUrl", DataType = "string", IsRequired = false, Description = "")]
        [DataMember]
        public string ExternalUrl { get; set; }

        /// <summary>
        /// This note goes with ExternalUrl.
        /// </summary>
        [ApiMember(Name = "ExternalUrlNote", DataType = "string", IsRequired = false, Description = "")]
        [DataMember]
        public string ExternalUrlNote { get; set; }

        /// <summary>
        /// Name/Id of branch/office
        /// </summary>
        [ApiMember(Name = "BranchId", DataType = "string", IsRequired = false, Description = "Name/Id of branch/office")]
        [DataMember]
        public string BranchId { get; set; }

        /// <summary>
        /// Name/Id of area, e.g. München-Nord
        /// </summary>
        [ApiMember(Name = "AreaId", DataType = "string", IsRequired = false, Description = "Name/Id of area, e.g. München-Nord")]
        [DataMember]
        public string AreaId { get; set; }

        /// <summary>
        /// Name/Id of Berlin-Charlottenburg
        /// </summary>
        [ApiMember(Name = "BoroughId", DataType = "string", IsRequired = false, Description = "Name/Id of Berlin-Charlottenburg")]
        [DataMember]
        public string BoroughId { get; set; }

        /// <summary>
        /// Name of Borough
        /// </summary>
        [ApiMember(Name = "Office", DataType = "string", IsRequired = false, Description = "Name of Borough")]
        [DataMember]
        public string Office { get; set; }

        /// <summary>
        /// Custom Text for the venue location
        /// </summary>
        [ApiMember(Name = "CustomVenueText", DataType = "string", IsRequired = false, Description = "Custom Text for the venue location")]
        [DataMember]
        public string CustomVenueText { get; set; }

        /// <summary>
        /// Additional note for course venues
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SupplementaryVenueText", IsRequired = false, Description = "Additional note for course venues", DataType = "string")]
        public string SupplementaryVenueText { get; set; }

        /// <summary>
        /// Goals for this course
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Goals", IsRequired = false, Description = "Goals for this course", DataType = "string")]
        public string Goals { get; set; }

        /// <summary>
        /// Does this course takes part in the cooperation portal
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CooperationStatus", DataType = "CooperationStatus", IsRequired = false, Description = "Does this course takes part in the cooperation portal")]
        public CooperationStatus CooperationStatus { get; set; }

        /// <summary>
        /// HasCooperationCourseChanges
        /// </summary>
        [DataMember]
        [ApiMember(Name = "HasCooperationCourseChanges", DataType = "bool", IsRequired = false, Description = "HasCooperationCourseChanges")]
        public bool HasCooperationCourseChanges { get; set; }

        /// <summary>
        /// Id of the cooperation master course
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CoopHashCode", DataType = "int", IsRequired = false, Description = "Holder field for cooperation hashcode during diff status export")]
        public GlobalId CooperationMasterCourseId { get; set; }

        /// <summary>
        /// Target code: production, staging area, etc. 
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ExportTarget", DataType = "List of strings", IsRequired = false, Description = "Target code: production, staging area, etc.")]
        public List<string> ExportTargets { get; set; }

        /// <summary>
        /// List of all course dates
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Dates", DataType = "List of CourseDate", IsRequired = false, Description = "List of all course dates")]
        public List<CourseDate> Dates { get; set; }

        /// <summary>
        /// list of all course fees
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Fees", IsRequired = false, Description = "list of all course fees", DataType = "List of fees")]
        public List<CourseFee> Fees { get; set; }

        /// <summary>
        /// List of alternative AlternateFeeGroups that can replace default course fee. Used for child fees.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "AlternateFeeGroups", IsRequired = false, Description = "List of alternative AlternateFeeGroups that can replace default course fee. Used for child fees.", DataType = "List of AlternateFeeGroups")]
        public List<AlternateFeeGroup> AlternateFeeGroups { get; set; }

        /// <summary>
        /// lecturer information
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Lecturers", IsRequired = false, Description = "lecturer information", DataType = "List of lecturers")]
        public List<CourseLecturer> Lecturers { get; set; }

        /// <summary>
        /// room informaion
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Venues", IsRequired = false, Description = "room informaion", DataType = "List of course venues")]
        public List<CourseVenue> Venues { get; set; }

        /// <summary>
        /// Ids of assigned categories
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CategoryIds", IsRequired = false, Description = "Ids of assigned categories", DataType = "List of strings")]
        public List<string> CategoryIds { get; set; }

        /// <summary>
        /// Ids of portal categories (Must be global id)
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PortalCategoryIds", IsRequired = false, Description = "Ids of portal categories (Must be global id)", DataType = "List of strings")]
        public List<string> PortalCategoryIds { get; set; }

        /// <summary>
        /// List of target group markers
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TargetGroups", IsRequired = false, Description = "List of target group markers", DataType = "List of strings")]
        public List<string> TargetGroups { get; set; }

        /// <summary>
        /// List of tags
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Tags", IsRequired = false, Description = "List of tags", DataType = "List of strings")]
        public List<string> Tags { get; set; }

        /// <summary>
        /// List of optional items to buy
        /// </summary>
        [DataMember]
        [ApiMember(Name = "OptionalItems", IsRequired = false, Description = "List of optional items to buy", DataType = "List of optional items")]
        public List<CourseOptionalItem> OptionalItems { get; set; }

        /// <summary>
        /// List of further search items or words 
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SearchItems", IsRequired = false, Description = "List of further search items or words", DataType = "List of strings")]
        public List<string> SearchItems { get; set; }

        /// <summary>
        /// List of course ids of alternative
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CourseAlternatives", IsRequired = false, Description = "List of course ids of alternative", DataType = "List of string")]
        public List<GlobalId> CourseAlternatives { get; set; }

        /// <summary>
        /// List of download links 
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Documents", IsRequired = false, Description = "List of download links", DataType = "List of documents")]
        public List<Document> Documents { get; set; }

        /// <summary>
        /// List of course specific discounts. (GARNEZO-Card not allowed, override rate, ...)
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CourseCustomDiscounts", IsRequired = false, Description = "List of course specific discounts. (GARNEZO-Card not allowed, override rate, ...)", DataType = "List of CourseCustomDiscount")]
        public List<CourseCustomDiscount> CourseCustomDiscounts { get; set; }

        /// <summary>
        /// This is a dictionary keyed by string. It is ignored for XML serialization because
        /// XmlSerializer cannot handle IDictionary, but it is still part of the data contract.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        [ApiMember(Name = "LocalizedContents", IsRequired = false, Description = "Dictionary with localized contents", DataType = "Dictionary<string,LocalizedContents>")]
        public Dictionary<string, LocalizedContents> LocalizedContents { get; set; }

        /// <summary>
        /// List of submodules
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SubModules", IsRequired = true, Description = "List of submodules", DataType = "List<SubModule>")]
        public List<SubModule> SubModules { get; set; }

        /// <summary>
        /// CourseRequest
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RequestedCourse", IsRequired = true, Description = "CourseRequest", DataType = "RequestedCourse")]
        public RequestedCourse CourseRequest { get; set; }

        /// <summary>
        /// List of CourseValidationOptions
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CourseValidationOptions", IsRequired = false, Description = "List of CourseValidationOptions", DataType = "List<ValidationOptions>")]
        public List<ValidationOptions> CourseValidationOptions { get; set; }

        /// <summary>
        /// List of active promotions 
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Promotions", IsRequired = true, Description = "List of active promotions", DataType = "List<CoursePromotion>")]
        public List<CoursePromotion> Promotions { get; set; }

        /// <summary>
        /// List of report that should not be called for this course. 
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ReportConstraints", IsRequired = false, Description = "List of report that should not be called for this course.", DataType = "List<CourseReportConstraint>")]
        public List<CourseReportConstraint> ReportConstraints { get; set; }

        /// <summary>
        /// Access data for online courses
        /// </summary>
        [IgnoreDataMember]
        [ApiMember(Name = "OnlineAccess", IsRequired = false, Description = "Access data for online courses", DataType = "CourseOnlineAccessData")]
        public CourseOnlineAccessData OnlineAccess { get; set; }

        /// <summary>
        /// List of available variations (e.g. offline/online) 
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Variations", IsRequired = false, Description = "List of available variations (e.g. offline/online)", DataType = "List<CourseVariationGroup>")]
        public List<CourseVariationGroup> Variations { get; set; }

        /// <summary>
        /// List of course staffers
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Staffers", IsRequired = false, Description = "List of course staffers", DataType = "List<CourseStaffer>")]
        public List<CourseStaffer> Staffers { get; set; }

        /// <summary>
        /// VendorName
        /// </summary>
        [ApiMember(Name = "VendorName", DataType = "string", IsRequired = false, Description = "VendorName")]
        [DataMember]
        public string VendorName { get; set; }

        /// <summary>
        /// TenantId
        /// </summary>
        [ApiMember(Name = "TenantId", DataType = "string", IsRequired = false, Description = "TenantId")]
        [DataMember]
        public string TenantId { get; set; }

        /// <summary>
        /// Database change action
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DbChangeAction", IsRequired = false, Description = "List of course ids of alternative", DataType = "DbChangeAction")]
        public DbChangeAction DbChangeAction { get; set; }

        /// <summary>
        /// Recursively set DbChangeAction using new value
        /// </summary>
        /// <param name="removeDeletedEntries">Remove or store changes of entities marked as deleted</param>
        /// <param name="getNewChangeValue">Function to acquire new change value</param>
        /// <param name="filter">Filter (expression evaluates to true), that objects should be modified at all</param>
        public void SetDbChangeAction(bool removeDeletedEntries, Func<ITrackChanges, DbChangeAction> getNewChangeValue, Func<ITrackChanges, bool> filter = null)
        {
            // Child lecturers and venues are updated before this object. The filter and
            // getNewChangeValue callbacks therefore run on the children first. Dates, fees and the
            // other collections are not touched here.
            if (Lecturers != null)
            {
                // Each lecturer gets the same flag and callbacks. A null entry in the list would
                // throw here.
                Lecturers.ForEach(l => l.SetDbChangeAction(removeDeletedEntries, getNewChangeValue, filter));
            }

            if (Venues != null)
            {
                Venues.ForEach(v => v.SetDbChangeAction(removeDeletedEntries, getNewChangeValue, filter));
            }

            // A null filter means the course itself is always updated. Otherwise it is updated
            // only when the filter returns true. The children have already been handled either
            // way, so a filter that rejects the course does not stop the lecturers and venues from
            // changing.
            if (filter == null || filter(this))
            {
                // getNewChangeValue must not be null; it is called with this course to get its new
                // action.
                DbChangeAction = getNewChangeValue(this);
            }
        }

        /// <summary>
        /// Holder field for hashcode during diff status export
        /// </summary>
        [IgnoreDataMember]
        [ApiMember(Name = "HashCode", IsRequired = false, Description = "Holder field for hashcode during diff status export", DataType = "int")]
        public int HashCode { get; set; }

        /// <summary>
        /// Default hash
        /// </summary>
        [SuppressMessage("Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Necessarry evil")]
        public override int GetHashCode()
        {
            // This starts from the base class hash and then folds in each submodule in list order.
            // A null or empty SubModules list leaves the base hash unchanged. Nothing else
            // declared in this class takes part, so two instances can differ in other fields and
            // still have the same hash.
            var hash = base.GetHashCode();

            if (!SubModules.IsNullOrEmpty())
            {
                foreach (var m in SubModules)
                {
                    // Plain multiply-and-add on int. It is unchecked by default, so large values
                    // wrap around instead of throwing.
                    hash = (hash * 23) + m.GetHashCode();
                }
            }
            return hash;
        }

        /// <summary>
        /// Hashing for cooperation portal
        /// </summary>
        [SuppressMessage("Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Necessarry evil")]
        public int GetCoopHashCode()
        {
            // This is a change-detection hash for the cooperation portal export. It is separate
            // from GetHashCode and covers only the fields that matter to partners. Every term is
            // mixed in as hash*23 + value, with unchecked int arithmetic by default, so overflow
            // wraps around instead of throwing. For example, 17*23 + 5 = 396. Adding, removing or
            // reordering any term changes every stored hash, so all courses will be reported as
            // changed once.
            var hash = 17;
            hash = (hash * 23) + MaxAttend.GetHashCode();
            hash = (hash * 23) + MinAttend.GetHashCode();
            // A null date is mapped to DateTime.MinValue. A missing date therefore hashes the same
            // as an explicit MinValue, but differs from any real date.
            hash = (hash * 23) + (StartDate ?? DateTime.MinValue).GetHashCode();
            hash = (hash * 23) + (EndDate ?? DateTime.MinValue).GetHashCode();
            hash = (hash * 23) + (BookableFrom ?? DateTime.MinValue).GetHashCode();
            hash = (hash * 23) + (BookableTo ?? DateTime.MinValue).GetHashCode();
            // Whitespace-only content is treated the same as null or empty.
            hash = (hash * 23) + (string.IsNullOrWhiteSpace(Content) ? string.Empty : Content).GetHashCode();
            // A null UnitCount hashes the same as 0.
            hash = (hash * 23) + (UnitCount ?? 0).GetHashCode();
            hash = (hash * 23) + (string.IsNullOrWhiteSpace(Duration) ? string.Empty : Duration).GetHashCode();

            // Adds 1 when DynamicData holds "CourseType" whose string form is exactly "E", and 0
            // otherwise. A null value, a missing key or any other text all hash the same. Only
            // this one marker from DynamicData takes part in the cooperation hash; other dynamic
            // fields can change without changing it.
            hash = (hash * 23) + (DynamicData != null && DynamicData.ContainsKey("CourseType") && (DynamicData["CourseType"]?.ToString() == "E") ? 1 : 0).GetHashCode();

            object ot;
            // The entry is hashed only when it is a string. A missing key, a null value or a
            // non-string value falls to the else branch, so all three give the same hash.
            if (DynamicData != null && DynamicData.TryGetValue("OnlineAccess_crypt", out ot) && ot is string os)
            {
                // Blank or whitespace-only text is hashed as the empty string, so null, "" and "
                // " count as the same content and do not show up as a change.
                hash = (hash * 23) + (string.IsNullOrWhiteSpace(os) ? string.Empty : os).GetHashCode();
            }
            else
            {
                // The multiply still runs when the entry is absent. This keeps the positions of
                // the later terms the same, so a missing section shifts the hash in a fixed way
                // instead of letting the next section's values slide into its place.
                hash *= 23;
            }

            // Null and empty lists both take the else branch and give the same hash. The order of
            // the items matters: the same venues in a different order give a different hash, so
            // the list order must stay stable between exports or every course will look changed.
            if (!Venues.IsNullOrEmpty())
            {
                foreach (var w in Venues)
                {
                    // A null item adds 0 but still multiplies, so a null entry differs from a
                    // missing entry. For example, with hash h and one null venue the result is
                    // h*23, while two null venues give h*23*23.
                    hash = (hash * 23) + (w?.GetCoopHashCode() ?? 0);
                }
            }
            else
            {
                // An empty section still multiplies by 23, like the other sections. This keeps the
                // layout of the hash fixed whether or not the section has items.
                hash *= 23;
            }

            // Same rules as for the venues: null and empty give the same result, and the order of
            // the dates is part of the hash.
            if (!Dates.IsNullOrEmpty())
            {
                foreach (var d in Dates)
                {
                    hash = (hash * 23) + (d?.GetCoopHashCode() ?? 0);
                }
            }
            else
            {
                hash *= 23;
            }

            // Same rules as for the venues: null and empty give the same result, and the order of
            // the lecturers is part of the hash.
            if (!Lecturers.IsNullOrEmpty())
            { 
                foreach (var l in Lecturers)
                {
                    hash = (hash * 23) + (l?.GetCoopHashCode() ?? 0);
                }
            }
            else
            {
                hash *= 23;
            }

            // ExecutionType is mixed in last, so its position in the sequence is fixed. Moving it
            // changes the hash of every course.
            hash = (hash * 23) + ExecutionType.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Clone the course details (shallow copy)
        /// </summary>
        public CourseDetails Clone()
        {
            // This is a shallow copy. All lists, dictionaries, GlobalId references and nested
            // objects are shared with the original, so changing Dates, Venues, DynamicData and the
            // like on the copy also changes the original. Value-type fields such as the ints and
            // the enums are copied.
            return (CourseDetails)this.MemberwiseClone();
        }
    }
}
