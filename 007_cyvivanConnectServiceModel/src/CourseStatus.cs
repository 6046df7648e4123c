/*
 * Describes one course's booking and visibility state as a serializable data contract: identity,
 * schedule, attendance counts, visibility and booking windows, highlight settings, and per-course
 * overrides of general booking options. CourseId is both the primary key and the IHasId identity,
 * and ToString prefers the course number over that key. GetHashCode folds many fields into one
 * value, including some that are not serialized (OrderType, NotBookableReasons, MainModuleId,
 * Revision). Others do not affect it, such as GlobalId, CourseNumberDisplay, CurPartner,
 * MaxPartner, LockStartedCourses, FewsSeatsLeftThreshold and the sub-module id, name and pick
 * limits.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Every ISubModule member carries IgnoreDataMember, so the DataContract serializer leaves
    /// sub-module data out of the course status it writes.
    /// </summary>
    [DataContract]
    public class CourseStatus :
        IHasId<string>,
        IHasCourseTitle,
        ISubModule
    {
        #region Implementation of IHasId<string>

        /// <summary>
        /// Read-only mirror of CourseId for IHasId. Ignore keeps it out of OrmLite table mappings
        /// and IgnoreDataMember keeps it out of serialized output, so the key is never stored or
        /// sent twice.
        /// </summary>
        [IgnoreDataMember, Ignore]
        public string Id => CourseId;

        #endregion

        /// <summary>
        /// This is the ToString fallback when CourseNumber is null or empty. GetHashCode hashes a
        /// null value as an empty string.
        /// </summary>
        [ApiMember(
            Name = nameof(CourseId),
            DataType = DataTypes.String,
            Description = "CourseId (=primary key) in target database",
            IsRequired = true)]
        [DataMember]
        public string CourseId { get; set; }


        /// <summary>
        /// Not included in GetHashCode, so two statuses that differ only in GlobalId produce the
        /// same hash.
        /// </summary>
        [DataMember][ApiMember(Name = nameof(GlobalId), IsRequired = true, Description = "Global id", DataType = nameof(GlobalId))] public GlobalId GlobalId { get; set; }

        /// <summary>
        /// ToString returns this whenever it is non-empty, even if it holds only spaces.
        /// GetHashCode hashes null, empty and whitespace-only values all as the empty string.
        /// </summary>
        [ApiMember(
            Name = nameof(CourseNumber),
            DataType = DataTypes.String,
            Description = "",
            IsRequired = false)]
        [DataMember]
        public string CourseNumber { get; set; }

        /// <summary>
        /// Not part of GetHashCode.
        /// </summary>
        [ApiMember(
            Name = nameof(CourseNumberDisplay),
            DataType = DataTypes.String,
            Description = "",
            IsRequired = false)]
        [DataMember]
        public string CourseNumberDisplay { get; set; }

        [ApiMember(Name = nameof(Period),
            DataType = DataTypes.String,
            Description = "",
            IsRequired = false)]
        [DataMember]
        public string Period { get; set; }

        [ApiMember(Name = nameof(Title),
            DataType = DataTypes.String,
            Description = "",
            IsRequired = false)]
        [DataMember]
        public string Title { get; set; }

        [ApiMember(Name = nameof(SubTitle),
            DataType = DataTypes.String,
            Description = "",
            IsRequired = false)]
        [DataMember]
        public string SubTitle { get; set; }

        [ApiMember(Name = nameof(SubTitle2),
            DataType = DataTypes.String,
            Description = "",
            IsRequired = false)]
        [DataMember]
        public string SubTitle2 { get; set; }

        [ApiMember(Name = nameof(CourseType),
            DataType = DataTypes.String,
            Description = "",
            IsRequired = false)]
        [DataMember]
        public string CourseType { get; set; }

        /// <summary>
        /// Hashed with its full time of day. The visible, bookable and highlight windows below are
        /// hashed by their Date part only. A null StartDate hashes like DateTime.MinValue.
        /// </summary>
        [ApiMember(Name = nameof(StartDate),
            DataType = nameof(DateTime) + "?",
            Description = "",
            IsRequired = false)]
        [DataMember]
        public DateTime? StartDate { get; set; }

        [ApiMember(Name = nameof(EndDate),
            DataType = nameof(DateTime) + "?",
            Description = "",
            IsRequired = false)]
        [DataMember]
        public DateTime? EndDate { get; set; }

        [ApiMember(Name = nameof(Cancelled),
            DataType = DataTypes.Boolean,
            Description = "",
            IsRequired = false)]
        [DataMember]
        public bool Cancelled { get; set; }

        [ApiMember(Name = nameof(CurAttend),
            DataType = DataTypes.Int,
            Description = "",
            IsRequired = false)]
        [DataMember]
        public int CurAttend { get; set; }

        [ApiMember(Name = nameof(MinAttend), IsRequired = true, Description = "mininmal number of attendees", DataType = DataTypes.Int)] [DataMember]
        public int MinAttend { get; set; }

        [ApiMember(Name = nameof(MaxAttend),
            DataType = DataTypes.Int,
            Description = "",
            IsRequired = false)]
        [DataMember]
        public int MaxAttend { get; set; }

        /// <summary>
        /// CurPartner and MaxPartner are both left out of GetHashCode.
        /// </summary>
        [ApiMember(Name = nameof(CurPartner), IsRequired = true, Description = "Current number of partner/child registrations", DataType = DataTypes.Int)] [DataMember]
        public int CurPartner { get; set; }

        [ApiMember(Name = nameof(MaxPartner), IsRequired = true, Description = "Max. number of partner/child registrations", DataType = DataTypes.Int + "?")] [DataMember] public Nullable<int> MaxPartner { get; set; }

        [ApiMember(Name = nameof(WaitingList),
            DataType = DataTypes.Int,
            Description = "",
            IsRequired = false)]
        [DataMember]
        public int WaitingList { get; set; }

        [ApiMember(Name = nameof(Visible),
            DataType = DataTypes.Boolean,
            Description = "",
            IsRequired = false)]
        [DataMember]
        public bool Visible { get; set; }

        /// <summary>
        /// GetHashCode uses only VisibleFrom.Date, so 08:00 and 17:00 on the same day hash
        /// identically. A null value hashes like DateTime.MinValue. VisibleTo, BookableFrom,
        /// BookableTo, IsHighlightFrom and IsHighlightTo are treated the same way.
        /// </summary>
        [ApiMember(Name = nameof(VisibleFrom),
            DataType = nameof(DateTime) + "?",
            Description = "",
            IsRequired = false)]
        [DataMember]
        public DateTime? VisibleFrom { get; set; }

        [ApiMember(Name = nameof(VisibleTo),
            DataType = nameof(DateTime) + "?",
            Description = "",
            IsRequired = false)]
        [DataMember]
        public DateTime? VisibleTo { get; set; }

        /// <summary>
        /// Hashed through ListOfReasons' own GetHashCode, with 0 used when the value is null.
        /// </summary>
        [ApiMember(Name = nameof(NotVisibleReasons),
            DataType = nameof(ListOfReasons),
            Description = "Reasons for couse not being visible.",
            IsRequired = false)]
        [DataMember]
        public ListOfReasons NotVisibleReasons { get; set; }

        [ApiMember(Name = nameof(Bookable),
            DataType = nameof(BookableEnum),
            Description = "Original content of bookable",
            IsRequired = false)]
        [DataMember]
        public BookableEnum Bookable { get; set; }

        [ApiMember(Name = nameof(BookableFrom),
            DataType = nameof(DateTime) + "?",
            Description = "",
            IsRequired = false)]
        [DataMember]
        public DateTime? BookableFrom { get; set; }

        [ApiMember(Name = nameof(BookableTo),
            DataType = nameof(DateTime) + "?",
            Description = "",
            IsRequired = false)]
        [DataMember]
        public DateTime? BookableTo { get; set; }

        #region BookingMode
        /// <summary>
        /// The ApiMember name only labels this in API metadata. DataMember sets no Name, so the
        /// serialized member is still called BookingMode.
        /// </summary>
        [ApiMember(Name = "SupportedRegistrationMode",
            DataType = nameof(RegistrationMode),
            Description = "Supported registration mode (e.g. single, multiple, etc.)",
            IsRequired = false)]
        [DataMember]
        public RegistrationMode BookingMode { get; set; }
        #endregion BookingMode

        #region BookingAvailability
        /// <summary>
        /// Same split as BookingMode: OrderAvailability is the metadata label, while the serialized
        /// name stays BookingAvailability.
        /// </summary>
        [ApiMember(Name = "OrderAvailability",
             DataType = "OrderAvailabilityEnum",
             Description = "Marker for course availability, 0=grey, 1=green, 2=yellow, 3=red",
             IsRequired = false)]
        [DataMember]
        public AvailabilityEnum BookingAvailability { get; set; }

        /// <summary>
        /// Hashed as a whole through HashHelpers.ComputeHashCode, as the last term of the first
        /// accumulated block.
        /// </summary>
        [DataMember][ApiMember(Name = nameof(BookableExplanations), IsRequired = true, Description = "List of explanations for booking status.", DataType = "List<ResponseError>")] public List<Reason> BookableExplanations { get; set; }
        #endregion BookingAvailability

        [ApiMember(
            Name = nameof(BookableIconClassHint),
            DataType = DataTypes.String,
            Description = "Hint to customize bookable icon css class",
            IsRequired = false)]
        [DataMember]
        public string BookableIconClassHint { get; set; }

        [ApiMember(
            Name = nameof(BookableLabelClassHint),
            DataType = DataTypes.String,
            Description = "Hint to customize bookable label css class",
            IsRequired = false)]
        [DataMember]
        public string BookableLabelClassHint { get; set; }

        /// <summary>
        /// Not serialized, yet GetHashCode includes it, with null hashed as an empty string.
        /// </summary>
        [IgnoreDataMember]
        public string OrderType { get; set; }

        /// <summary>
        /// Not serialized, yet hashed through its own GetHashCode, with 0 used when null.
        /// </summary>
        [IgnoreDataMember]
        public ListOfReasons NotBookableReasons { get; set; }

        /// <summary>
        /// GetHashCode substitutes false.GetHashCode() for null, so null and false give the same
        /// hash. IgnoreRegistrationDeadline below is handled the same way.
        /// </summary>
        [ApiMember(Name = nameof(DisableWaitingList), IsRequired = true, Description = "Disable waiting list", DataType = DataTypes.Bool + "?")] [DataMember] public Nullable<bool> DisableWaitingList { get; set; }

        [ApiMember(Name = nameof(IgnoreRegistrationDeadline), IsRequired = true, Description = "Ignore registration deadline", DataType = DataTypes.Bool + "?")] [DataMember] public Nullable<bool> IgnoreRegistrationDeadline { get; set; }

        /// <summary>
        /// Not part of GetHashCode.
        /// </summary>
        [ApiMember(Name = nameof(LockStartedCourses), IsRequired = true, Description = "Override option 'BookingOptions.LockStartedCourses' per course", DataType = DataTypes.Bool + "?")] [DataMember] public Nullable<bool> LockStartedCourses { get; set; }

        /// <summary>
        /// GetHashCode uses 0 for null.
        /// </summary>
        [ApiMember(Name = nameof(BookableAfterDeadline), IsRequired = true, Description = "Booking state of expiration of registration deadline." + "Can be used by API to update course status on the fly.", DataType = "Bookable")] [DataMember] public Nullable<BookableEnum> BookableAfterDeadline { get; set; }

        [ApiMember(Name = nameof(IsHighlight), DataType = DataTypes.Bool, Description = "", IsRequired = false)] [DataMember] public bool IsHighlight { get; set; }

        [ApiMember(Name = nameof(IsHighlightFrom), DataType = nameof(DateTime) + "?", Description = "", IsRequired = false)] [DataMember] public DateTime? IsHighlightFrom { get; set; }

        [ApiMember(Name = nameof(IsHighlightTo), DataType = nameof(DateTime) + "?", Description = "", IsRequired = false)] [DataMember] public DateTime? IsHighlightTo { get; set; }

        /// <summary>
        /// Null hashes as 0, which is also the hash of the int value 0, so a null weight and a
        /// weight of 0 contribute identically.
        /// </summary>
        [ApiMember(Name = nameof(HighlightWeight), DataType = DataTypes.Int + "?", Description = "", IsRequired = false)] [DataMember] public int? HighlightWeight { get; set; }

        [ApiMember(Name = nameof(ArticleType), DataType = nameof(OrderDetailType), Description = "", IsRequired = false)] [DataMember] public OrderDetailType ArticleType { get; set; }

        #region Implementation of ISubModule

        /// <summary>
        /// Not serialized, but hashed directly through MainModuleId.GetHashCode() near the end of
        /// GetHashCode.
        /// </summary>
        [IgnoreDataMember]
        public GlobalId MainModuleId { get; set; }

        /// <summary>
        /// SubModuleId, SubModuleName, SubModulePickMin and SubModulePickMax are neither serialized
        /// nor hashed.
        /// </summary>
        [IgnoreDataMember]
        public string SubModuleId { get; set; }

        [IgnoreDataMember]
        public string SubModuleName { get; set; }

        [IgnoreDataMember]
        public int? SubModulePickMin { get; set; }

        [IgnoreDataMember]
        public int? SubModulePickMax { get; set; }

        #endregion

        /// <summary>
        /// Not part of GetHashCode.
        /// </summary>
        [ApiMember(Name = nameof(FewsSeatsLeftThreshold), IsRequired = true, Description = "Number of seats left that should trigger 'few seats left' warning. Override for config entry.", DataType = DataTypes.Int + "?")] [DataMember] public int? FewsSeatsLeftThreshold { get; set; }

        /// <summary>
        /// Not serialized, but it is the final hash term, with whitespace-only values hashed as
        /// empty.
        /// </summary>
        [IgnoreDataMember]
        public string Revision { get; set; }

        /// <summary>
        /// For example, CourseNumber "A-12" with CourseId "77" gives "A-12". A null or empty
        /// CourseNumber gives "77".
        /// </summary>
        public override string ToString() => CourseNumber.IsNullOrEmpty() ? CourseId : CourseNumber;

        #region Overrides of Object

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Seeds the running hash with 17, then multiplies by 23 and adds each field's hash.
            // unchecked lets the arithmetic wrap silently on overflow instead of throwing. With a
            // null CourseId, the seed becomes 17*23 = 391 plus the hash of the empty string.
            var result = unchecked(17 * 23 + (CourseId ?? string.Empty).GetHashCode());

            // Each step computes result*23 + fieldHash, read from the innermost parenthesis
            // outward. Order therefore matters: swapping two fields' positions changes the result.
            // Strings are normalized so that null, empty and whitespace hash alike. Nullable dates
            // fall back to DateTime.MinValue, and nullable bools fall back to false.
            result = unchecked((((((((((((((((((((((((((result * 23 + (string.IsNullOrWhiteSpace(CourseNumber)
                ? string.Empty
                : CourseNumber).GetHashCode()) * 23 + (string.IsNullOrWhiteSpace(Period)
                ? string.Empty
                : Period).GetHashCode()) * 23 + (string.IsNullOrWhiteSpace(Title)
                ? string.Empty
                : Title).GetHashCode()) * 23 + (string.IsNullOrWhiteSpace(SubTitle)
                ? string.Empty
                : SubTitle).GetHashCode()) * 23 + (string.IsNullOrWhiteSpace(SubTitle2)
                ? string.Empty
                : SubTitle2).GetHashCode()) * 23 + (string.IsNullOrWhiteSpace(CourseType)
                ? string.Empty
                : CourseType).GetHashCode()) * 23 + (StartDate ?? DateTime.MinValue).GetHashCode()) * 23 + (EndDate ?? DateTime.MinValue).GetHashCode()) * 23 + Cancelled.GetHashCode()) * 23 + CurAttend.GetHashCode()) * 23 + MinAttend.GetHashCode()) * 23 + MaxAttend.GetHashCode()) * 23 + WaitingList.GetHashCode()) * 23 + Visible.GetHashCode()) * 23 + (VisibleFrom?.Date ?? DateTime.MinValue).GetHashCode()) * 23 + (VisibleTo?.Date ?? DateTime.MinValue).GetHashCode()) * 23 + (NotVisibleReasons?.GetHashCode() ?? 0)) * 23 + Bookable.GetHashCode()) * 23 + (BookableFrom?.Date ?? DateTime.MinValue).GetHashCode()) * 23 + (BookableTo?.Date ?? DateTime.MinValue).GetHashCode()) * 23 + (DisableWaitingList?.GetHashCode() ?? false.GetHashCode())) * 23 + (IgnoreRegistrationDeadline?.GetHashCode() ?? false.GetHashCode())) * 23 + (BookableAfterDeadline?.GetHashCode() ?? 0)) * 23 + BookingMode.GetHashCode()) * 23 + BookingAvailability.GetHashCode()) * 23 + HashHelpers.ComputeHashCode(BookableExplanations));
            // Continues the same result*23 + fieldHash chain over the styling hints, the
            // non-serialized OrderType, NotBookableReasons and MainModuleId, the highlight fields,
            // ArticleType and Revision.
            result = unchecked(((((((((((result * 23 + (BookableIconClassHint ?? string.Empty).GetHashCode()) * 23 + (BookableLabelClassHint ?? string.Empty).GetHashCode()) * 23 + (OrderType ?? string.Empty).GetHashCode()) * 23 + (NotBookableReasons?.GetHashCode() ?? 0)) * 23 + IsHighlight.GetHashCode()) * 23 + (IsHighlightFrom?.Date ?? DateTime.MinValue).GetHashCode()) * 23 + (IsHighlightTo?.Date ?? DateTime.MinValue).GetHashCode()) * 23 + (HighlightWeight?.GetHashCode() ?? 0)) * 23 + ArticleType.GetHashCode()) * 23 + MainModuleId.GetHashCode()) * 23 + (string.IsNullOrWhiteSpace(Revision) ? string.Empty : Revision).GetHashCode());

            return result;
        }

        #endregion
    }
}
