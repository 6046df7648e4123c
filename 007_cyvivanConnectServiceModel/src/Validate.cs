/*
 * Declares the values a validation step exchanges with its callers: named error codes, option
 * values built from bits, and an overall status. There is no logic here; the enums only carry
 * values. ValidationErrorCode and ValidationOptions are marked with DataContract and EnumMember
 * for data contract serialization, while ValidationStatus is not.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// No member sets a value, so each code's number is its position in the list: None is 0,
    /// AccountHolderIdMissing 1, AccountHolderMissing 2, and so on. Inserting a member anywhere but
    /// after the last one shifts the number of every member below it. That matters to anything that
    /// stores or compares the numbers rather than the names.
    /// </summary>
    [DataContract]
    public enum ValidationErrorCode
    {
        /// <summary>
        /// None is 0, which is also the value of a ValidationErrorCode field that was never
        /// assigned.
        /// </summary>
        [EnumMember] None,

        [EnumMember]
        AccountHolderIdMissing,

        [EnumMember]
        AccountHolderMissing,

        [EnumMember]
        AgeRequired,

        [EnumMember]
        AlreadySignedUp,

        [EnumMember]
        AttachmentRequired,

        [EnumMember]
        AttachmentFileNotFound,

        [EnumMember]
        AttachmentFileNotValid,

        [EnumMember]
        AttendantBarred,

        [EnumMember]
        AttendantBarredByMainPerson,

        [EnumMember]
        AttendantNotInPersonList,

        [EnumMember]
        AttendantsCountMismatch,

        [EnumMember]
        AttendantsInternalIdMismatch,

        [EnumMember]
        AttendantsMissing,

        [EnumMember]
        BankAccountChanged,

        [EnumMember]
        BankAccountIdMissing,

        [EnumMember]
        BankMissing,

        [EnumMember]
        BicMissing,

        [EnumMember]
        BillingRecipientMissing,

        [EnumMember]
        CompanyModeNotSupported,

        [EnumMember]
        CompanyMissing,

        [EnumMember]
        CompanyNotAllowedAsAttendee,

        [EnumMember]
        ConfirmationIdMissing,

        [EnumMember]
        ConfirmationLinkMissing,

        [EnumMember]
        CouponAlreadyinUse,

        [EnumMember]
        CouponExpired,

        [EnumMember]
        CouponInvalid,

        [EnumMember]
        CouponNoFundsLeft,

        [EnumMember]
        CouponNotFound,

        [EnumMember]
        CouponVerificationFailed,

        [EnumMember]
        CourseCancelled,

        [EnumMember]
        CourseNotBookable,

        [EnumMember]
        CourseNotFound,

        [EnumMember]
        CourseVariationsRequired,

        [EnumMember]
        CourseVariationInvalid,

        [EnumMember]
        CourseVariationNotFound,

        [EnumMember]
        CourseVariationGroupKeyMissing,

        [EnumMember]
        CourseVariationMinRequired,

        [EnumMember]
        CourseVariationMaxExceeded,

        [EnumMember]
        CourseVariationRequiredQtyNotAvailable,

        [EnumMember]
        CourseVariationGroupNotFound,

        [EnumMember]
        DowngradeOnlyProspectiveBuyer,

        [EnumMember]
        DuplicateCoupons,

        [EnumMember]
        DynamicBookingDataInvalid,

        [EnumMember]
        EvenQuantityRequired,

        [EnumMember]
        IbanMissing,

        [EnumMember]
        InconsistentReservationQty,

        [EnumMember]
        InvalidAttendantCoupon,

        [EnumMember]
        InvalidConfirmationId,

        [EnumMember]
        InvalidCouponValue,

        [EnumMember]
        InvalidPaymentSchedule,

        [EnumMember]
        InvalidPromotionCode,

        [EnumMember]
        InvalidQuantityCoupon,

        [EnumMember]
        InvalidRegistrationLevelUpgradeWL,

        [EnumMember]
        InvalidUpgradeBaseRecordNotFound,

        [EnumMember]
        InvalidRegistrationModeConfirmReservation,

        [EnumMember]
        InvalidRegistrationModeRequestReservation,

        [EnumMember]
        InvalidReservation,

        [EnumMember]
        NoPaymentDetailsRequired,

        [EnumMember]
        NoFreeSeats,

        [EnumMember]
        NotEnoughFreeSeats,

        [EnumMember]
        OrderDetailsCountMismatch,

        [EnumMember]
        OrderDetailsCourseIdMismatch,

        [EnumMember]
        OrderDetailsMissing,

        [EnumMember]
        PaymentDetailsMissing,

        [EnumMember]
        PaymentMethodChanged,

        [EnumMember]
        PaymentMethodMissing,

        [EnumMember]
        PaymentMethodUnchanged,

        [EnumMember]
        PaymentMethodNotSupported,

        [EnumMember]
        PaymentProviderNotSupported,

        [EnumMember]
        PersonNotLinked,

        [EnumMember]
        QuantityMissing,

        [EnumMember]
        RegistrationLevelChanged,

        [EnumMember]
        RegistrationLevelMissing,

        [EnumMember]
        RequiredAmountNotAvailable,

        [EnumMember]
        ReservationMissing,

        [EnumMember]
        ReservationLimitExceeded,

        [EnumMember]
        ReservationExpired,

        [EnumMember]
        SomeValidationError,

        [EnumMember]
        SubModuleMissing,

        [EnumMember]
        SubModulesEmpty,

        [EnumMember]
        SubModulesIncomplete,

        [EnumMember]
        SubModulesOverBooked,

        [EnumMember]
        UpgradeInconsistentRegistrationLevel,

        [EnumMember]
        UserAccountIdMismatch,

        [EnumMember]
        UserDataMissing,

        [EnumMember]
        UserDataIncomplete,
        
        [EnumMember]
        ParentMissing,

        [EnumMember]
        ChildMissing,

        [EnumMember]
        MaxAgeExceeded,

        [EnumMember]
        InvalidFeeGroup,

        [EnumMember]
        MinAgeRequired,

        [EnumMember]
        ChangePersonRegistrationAlreadyExistsError,

        [EnumMember]
        WaitingListNotAllowedForReservationAccessCode,

        [EnumMember]
        CourseNotCancelable,

        [EnumMember]
        CourseNotCancelableQty,

        [EnumMember]
        CourseNotCancelableTerms,

        [EnumMember]
        NotEnoughFreePartnerSeats,

        [EnumMember]
        BankAccountIdNotInList,

        [EnumMember]
        ReservationConfirmationPersonNotFound,

        [EnumMember]
        OrderRegistrationModeNotMatched,

        [EnumMember]
        CustomConditionNotMatched,

        /// <summary>
        /// As the last member it has the highest value; codes appended after it leave every earlier
        /// number unchanged.
        /// </summary>
        [EnumMember]
        MeetingMinimumParticipantsLimitNotReached,
    }

    /// <summary>
    /// Every named value after Default has its own bit, except RequireAttachmentValidation. Options
    /// can therefore be combined with | and tested with &amp;; for example, IgnoreBookable |
    /// IgnoreAddressValidation is 1 | 16 = 17.
    /// </summary>
    [DataContract]
    public enum ValidationOptions
    {
        /// <summary>
        /// Default has no bit set, so testing any option against it with &amp; gives 0.
        /// </summary>
        [EnumMember]
        Default = 0,
        [EnumMember]
        IgnoreBookable = 1,
        [EnumMember]
        RequireAttachment = 1 << 1,
        /// <summary>
        /// Shift binds tighter than |, so this is (1 &lt;&lt; 2) | 2 = 6, the 4 bit plus the
        /// RequireAttachment bit. Choosing it also passes a test for RequireAttachment, but
        /// RequireAttachment alone does not pass a test for the 4 bit.
        /// </summary>
        [EnumMember]
        RequireAttachmentValidation = 1 << 2 | RequireAttachment,
        /// <summary>
        /// IgnoreAddressValidation is 16. Bit 8 went to Passthrough, which is declared after it.
        /// </summary>
        [EnumMember]
        IgnoreAddressValidation = 1 << 4,
        /// <summary>
        /// Every member here has an explicit value, so declaring this one last does not change any
        /// number, unlike in ValidationErrorCode.
        /// </summary>
        [EnumMember]
        Passthrough = 1 << 3
    }

    /// <summary>
    /// The values after Unknown are 1, 2 and 4, each a separate bit; no member has the value 3.
    /// </summary>
    public enum ValidationStatus
    {
        /// <summary>
        /// Unknown is 0, the value of a ValidationStatus that was never assigned.
        /// </summary>
        Unknown = 0,
        Valid = 1,
        PartiallyInvalid = 2,
        Invalid = 4
    }
}
