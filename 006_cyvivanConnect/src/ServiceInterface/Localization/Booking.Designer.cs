namespace cyvivan.Connect.ServiceInterface.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Booking {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Booking() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("cyvivan.Connect.ServiceInterface.Localization.Booking", typeof(Booking).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AccessCodeNotFound {
            get {
                return ResourceManager.GetString("AccessCodeNotFound", resourceCulture);
            }
        }

        public static string AccountHolderIdMissing {
            get {
                return ResourceManager.GetString("AccountHolderIdMissing", resourceCulture);
            }
        }

        public static string AccountHolderNotInPersonListBody {
            get {
                return ResourceManager.GetString("AccountHolderNotInPersonListBody", resourceCulture);
            }
        }

        public static string AccountHolderNotInPersonListHeader {
            get {
                return ResourceManager.GetString("AccountHolderNotInPersonListHeader", resourceCulture);
            }
        }

        public static string AddContactEntryBody {
            get {
                return ResourceManager.GetString("AddContactEntryBody", resourceCulture);
            }
        }

        public static string AddContactEntryHeader {
            get {
                return ResourceManager.GetString("AddContactEntryHeader", resourceCulture);
            }
        }

        public static string AgeRequired {
            get {
                return ResourceManager.GetString("AgeRequired", resourceCulture);
            }
        }

        public static string AlreadySignedUpBody {
            get {
                return ResourceManager.GetString("AlreadySignedUpBody", resourceCulture);
            }
        }

        public static string AlreadySignedUpBodyOther {
            get {
                return ResourceManager.GetString("AlreadySignedUpBodyOther", resourceCulture);
            }
        }

        public static string AlreadySignedUpBodyWl {
            get {
                return ResourceManager.GetString("AlreadySignedUpBodyWl", resourceCulture);
            }
        }

        public static string AttendantBarred {
            get {
                return ResourceManager.GetString("AttendantBarred", resourceCulture);
            }
        }

        public static string AttendantNotInPersonList {
            get {
                return ResourceManager.GetString("AttendantNotInPersonList", resourceCulture);
            }
        }

        public static string AttendantNotLinked {
            get {
                return ResourceManager.GetString("AttendantNotLinked", resourceCulture);
            }
        }

        public static string AttendantsCountMismatch {
            get {
                return ResourceManager.GetString("AttendantsCountMismatch", resourceCulture);
            }
        }

        public static string AttendantsInternalIdMismatch {
            get {
                return ResourceManager.GetString("AttendantsInternalIdMismatch", resourceCulture);
            }
        }

        public static string AttendantsMissing {
            get {
                return ResourceManager.GetString("AttendantsMissing", resourceCulture);
            }
        }

        public static string AutoCancellationBody {
            get {
                return ResourceManager.GetString("AutoCancellationBody", resourceCulture);
            }
        }

        public static string AutoCancellationHeader {
            get {
                return ResourceManager.GetString("AutoCancellationHeader", resourceCulture);
            }
        }

        public static string BankAccountChanged {
            get {
                return ResourceManager.GetString("BankAccountChanged", resourceCulture);
            }
        }

        public static string BankAccountIdMissing {
            get {
                return ResourceManager.GetString("BankAccountIdMissing", resourceCulture);
            }
        }

        public static string BankAccountIdUnchanged {
            get {
                return ResourceManager.GetString("BankAccountIdUnchanged", resourceCulture);
            }
        }

        public static string BankMandateExistsBody {
            get {
                return ResourceManager.GetString("BankMandateExistsBody", resourceCulture);
            }
        }

        public static string BankMandateExistsHeader {
            get {
                return ResourceManager.GetString("BankMandateExistsHeader", resourceCulture);
            }
        }

        public static string BankNotInList {
            get {
                return ResourceManager.GetString("BankNotInList", resourceCulture);
            }
        }

        public static string BillingRecipientMissingFromPersonListBody {
            get {
                return ResourceManager.GetString("BillingRecipientMissingFromPersonListBody", resourceCulture);
            }
        }

        public static string BillingRecipientMissingFromPersonListHeader {
            get {
                return ResourceManager.GetString("BillingRecipientMissingFromPersonListHeader", resourceCulture);
            }
        }

        public static string BookingCompleteBody {
            get {
                return ResourceManager.GetString("BookingCompleteBody", resourceCulture);
            }
        }

        public static string BookingCompleteHeader {
            get {
                return ResourceManager.GetString("BookingCompleteHeader", resourceCulture);
            }
        }

        public static string BookingConfirmationSendBody {
            get {
                return ResourceManager.GetString("BookingConfirmationSendBody", resourceCulture);
            }
        }

        public static string BookingConfirmationSendHeader {
            get {
                return ResourceManager.GetString("BookingConfirmationSendHeader", resourceCulture);
            }
        }

        public static string BookingConfirmationSkippedBody {
            get {
                return ResourceManager.GetString("BookingConfirmationSkippedBody", resourceCulture);
            }
        }

        public static string BookingConfirmationSkippedHeader {
            get {
                return ResourceManager.GetString("BookingConfirmationSkippedHeader", resourceCulture);
            }
        }

        public static string BookingErroneousBody {
            get {
                return ResourceManager.GetString("BookingErroneousBody", resourceCulture);
            }
        }

        public static string BookingErroneousHeader {
            get {
                return ResourceManager.GetString("BookingErroneousHeader", resourceCulture);
            }
        }

        public static string BookingErrorBody {
            get {
                return ResourceManager.GetString("BookingErrorBody", resourceCulture);
            }
        }

        public static string BookingErrorHeader {
            get {
                return ResourceManager.GetString("BookingErrorHeader", resourceCulture);
            }
        }

        public static string BookingProtocolSentBody {
            get {
                return ResourceManager.GetString("BookingProtocolSentBody", resourceCulture);
            }
        }

        public static string BookingProtocolSentHeader {
            get {
                return ResourceManager.GetString("BookingProtocolSentHeader", resourceCulture);
            }
        }

        public static string ChangedPaymentSchedule {
            get {
                return ResourceManager.GetString("ChangedPaymentSchedule", resourceCulture);
            }
        }

        public static string ChangePersonRegistrationAlreadyExistsError {
            get {
                return ResourceManager.GetString("ChangePersonRegistrationAlreadyExistsError", resourceCulture);
            }
        }

        public static string CheckReservationBody {
            get {
                return ResourceManager.GetString("CheckReservationBody", resourceCulture);
            }
        }

        public static string CheckReservationHeader {
            get {
                return ResourceManager.GetString("CheckReservationHeader", resourceCulture);
            }
        }

        public static string ChildMissing {
            get {
                return ResourceManager.GetString("ChildMissing", resourceCulture);
            }
        }

        public static string CompanyMissing {
            get {
                return ResourceManager.GetString("CompanyMissing", resourceCulture);
            }
        }

        public static string CompanyReservationLimitExceededBody {
            get {
                return ResourceManager.GetString("CompanyReservationLimitExceededBody", resourceCulture);
            }
        }

        public static string CouldNotFindConfirmationPerson {
            get {
                return ResourceManager.GetString("CouldNotFindConfirmationPerson", resourceCulture);
            }
        }

        public static string CourseCancelledBody {
            get {
                return ResourceManager.GetString("CourseCancelledBody", resourceCulture);
            }
        }

        public static string CourseNotBookable {
            get {
                return ResourceManager.GetString("CourseNotBookable", resourceCulture);
            }
        }

        public static string CourseNotFoundBody {
            get {
                return ResourceManager.GetString("CourseNotFoundBody", resourceCulture);
            }
        }

        public static string CourseVariationGroupKeyMissing {
            get {
                return ResourceManager.GetString("CourseVariationGroupKeyMissing", resourceCulture);
            }
        }

        public static string CourseVariationGroupNotFound {
            get {
                return ResourceManager.GetString("CourseVariationGroupNotFound", resourceCulture);
            }
        }

        public static string CourseVariationMaxExceeded {
            get {
                return ResourceManager.GetString("CourseVariationMaxExceeded", resourceCulture);
            }
        }

        public static string CourseVariationMinRequired {
            get {
                return ResourceManager.GetString("CourseVariationMinRequired", resourceCulture);
            }
        }

        public static string CourseVariationNotAvailable {
            get {
                return ResourceManager.GetString("CourseVariationNotAvailable", resourceCulture);
            }
        }

        public static string CourseVariationNotFound {
            get {
                return ResourceManager.GetString("CourseVariationNotFound", resourceCulture);
            }
        }

        public static string CourseVariationsRequired {
            get {
                return ResourceManager.GetString("CourseVariationsRequired", resourceCulture);
            }
        }

        public static string DowngradeOnlyProspectiveBuyer {
            get {
                return ResourceManager.GetString("DowngradeOnlyProspectiveBuyer", resourceCulture);
            }
        }

        public static string DuplicateWarningBody {
            get {
                return ResourceManager.GetString("DuplicateWarningBody", resourceCulture);
            }
        }

        public static string DuplicateWarningHeader {
            get {
                return ResourceManager.GetString("DuplicateWarningHeader", resourceCulture);
            }
        }

        public static string EpaymentErrorUnexpectedBody {
            get {
                return ResourceManager.GetString("EpaymentErrorUnexpectedBody", resourceCulture);
            }
        }

        public static string EpaymentErrorUnexpectedHeader {
            get {
                return ResourceManager.GetString("EpaymentErrorUnexpectedHeader", resourceCulture);
            }
        }

        public static string EpaymentProviderUnchanged {
            get {
                return ResourceManager.GetString("EpaymentProviderUnchanged", resourceCulture);
            }
        }

        public static string EpaymentRequiresReservationBody {
            get {
                return ResourceManager.GetString("EpaymentRequiresReservationBody", resourceCulture);
            }
        }

        public static string EpaymentRequiresReservationHeader {
            get {
                return ResourceManager.GetString("EpaymentRequiresReservationHeader", resourceCulture);
            }
        }

        public static string EpaymentTransactionMissing {
            get {
                return ResourceManager.GetString("EpaymentTransactionMissing", resourceCulture);
            }
        }

        public static string IbanMissing {
            get {
                return ResourceManager.GetString("IbanMissing", resourceCulture);
            }
        }

        public static string ImplicitUpgradeReservationHeader {
            get {
                return ResourceManager.GetString("ImplicitUpgradeReservationHeader", resourceCulture);
            }
        }

        public static string InconsistentReservationQty {
            get {
                return ResourceManager.GetString("InconsistentReservationQty", resourceCulture);
            }
        }

        public static string InvalidFeeGroup {
            get {
                return ResourceManager.GetString("InvalidFeeGroup", resourceCulture);
            }
        }

        public static string InvalidPaymentSchedule {
            get {
                return ResourceManager.GetString("InvalidPaymentSchedule", resourceCulture);
            }
        }

        public static string InvalidRegistrationLevelUpgrade {
            get {
                return ResourceManager.GetString("InvalidRegistrationLevelUpgrade", resourceCulture);
            }
        }

        public static string InvalidRegistrationModeConfirmReservation {
            get {
                return ResourceManager.GetString("InvalidRegistrationModeConfirmReservation", resourceCulture);
            }
        }

        public static string InvalidRegistrationModePair {
            get {
                return ResourceManager.GetString("InvalidRegistrationModePair", resourceCulture);
            }
        }

        public static string InvalidRegistrationModeRequestReservation {
            get {
                return ResourceManager.GetString("InvalidRegistrationModeRequestReservation", resourceCulture);
            }
        }

        public static string InvalidToken {
            get {
                return ResourceManager.GetString("InvalidToken", resourceCulture);
            }
        }

        public static string MandateOptionsMissing {
            get {
                return ResourceManager.GetString("MandateOptionsMissing", resourceCulture);
            }
        }

        public static string MaxAgeExceeded {
            get {
                return ResourceManager.GetString("MaxAgeExceeded", resourceCulture);
            }
        }

        public static string MergeBankDataBody {
            get {
                return ResourceManager.GetString("MergeBankDataBody", resourceCulture);
            }
        }

        public static string MergePersonalDataBody {
            get {
                return ResourceManager.GetString("MergePersonalDataBody", resourceCulture);
            }
        }

        public static string MergePersonalDataHeader {
            get {
                return ResourceManager.GetString("MergePersonalDataHeader", resourceCulture);
            }
        }

        public static string MinAgeRequired {
            get {
                return ResourceManager.GetString("MinAgeRequired", resourceCulture);
            }
        }

        public static string NewUserNameEmptyBody {
            get {
                return ResourceManager.GetString("NewUserNameEmptyBody", resourceCulture);
            }
        }

        public static string NoFreePartnerSeatsAvailable {
            get {
                return ResourceManager.GetString("NoFreePartnerSeatsAvailable", resourceCulture);
            }
        }

        public static string NoFreeSeatsAvailable {
            get {
                return ResourceManager.GetString("NoFreeSeatsAvailable", resourceCulture);
            }
        }

        public static string NoFreeSeatsAvailableUpgradeWL {
            get {
                return ResourceManager.GetString("NoFreeSeatsAvailableUpgradeWL", resourceCulture);
            }
        }

        public static string NoPaymentDetailsRequired {
            get {
                return ResourceManager.GetString("NoPaymentDetailsRequired", resourceCulture);
            }
        }

        public static string NotEnoughFreeSeats {
            get {
                return ResourceManager.GetString("NotEnoughFreeSeats", resourceCulture);
            }
        }

        public static string OneWayFixedPaymentDetailsMissingBody {
            get {
                return ResourceManager.GetString("OneWayFixedPaymentDetailsMissingBody", resourceCulture);
            }
        }

        public static string OneWayFixedPaymentDetailsMissingHeader {
            get {
                return ResourceManager.GetString("OneWayFixedPaymentDetailsMissingHeader", resourceCulture);
            }
        }

        public static string OneWayValidationErrorBody {
            get {
                return ResourceManager.GetString("OneWayValidationErrorBody", resourceCulture);
            }
        }

        public static string OneWayValidationErrorDetailsHeader {
            get {
                return ResourceManager.GetString("OneWayValidationErrorDetailsHeader", resourceCulture);
            }
        }

        public static string OneWayValidationErrorHeader {
            get {
                return ResourceManager.GetString("OneWayValidationErrorHeader", resourceCulture);
            }
        }

        public static string OnlineAccessLastMinuteBody {
            get {
                return ResourceManager.GetString("OnlineAccessLastMinuteBody", resourceCulture);
            }
        }

        public static string OnlineAccessLastMinuteErrorBody {
            get {
                return ResourceManager.GetString("OnlineAccessLastMinuteErrorBody", resourceCulture);
            }
        }

        public static string OnlineAccessLastMinuteErrorHeader {
            get {
                return ResourceManager.GetString("OnlineAccessLastMinuteErrorHeader", resourceCulture);
            }
        }

        public static string OnlineAccessLastMinuteHeader {
            get {
                return ResourceManager.GetString("OnlineAccessLastMinuteHeader", resourceCulture);
            }
        }

        public static string OrderAlreadyProcessed {
            get {
                return ResourceManager.GetString("OrderAlreadyProcessed", resourceCulture);
            }
        }

        public static string OrderDetailsCountMismatch {
            get {
                return ResourceManager.GetString("OrderDetailsCountMismatch", resourceCulture);
            }
        }

        public static string OrderDetailsCourseIdMismatch {
            get {
                return ResourceManager.GetString("OrderDetailsCourseIdMismatch", resourceCulture);
            }
        }

        public static string OrderDetailsMissing {
            get {
                return ResourceManager.GetString("OrderDetailsMissing", resourceCulture);
            }
        }

        public static string OrderMissingBody {
            get {
                return ResourceManager.GetString("OrderMissingBody", resourceCulture);
            }
        }

        public static string OrderNotFoundBody {
            get {
                return ResourceManager.GetString("OrderNotFoundBody", resourceCulture);
            }
        }

        public static string ParentMissing {
            get {
                return ResourceManager.GetString("ParentMissing", resourceCulture);
            }
        }

        public static string PaymentDetailsChangedBody {
            get {
                return ResourceManager.GetString("PaymentDetailsChangedBody", resourceCulture);
            }
        }

        public static string PaymentDetailsChangedHeader {
            get {
                return ResourceManager.GetString("PaymentDetailsChangedHeader", resourceCulture);
            }
        }

        public static string PaymentDetailsMissing {
            get {
                return ResourceManager.GetString("PaymentDetailsMissing", resourceCulture);
            }
        }

        public static string PaymentMethodChanged {
            get {
                return ResourceManager.GetString("PaymentMethodChanged", resourceCulture);
            }
        }

        public static string PaymentMethodMissing {
            get {
                return ResourceManager.GetString("PaymentMethodMissing", resourceCulture);
            }
        }

        public static string PaymentMethodNotSupported {
            get {
                return ResourceManager.GetString("PaymentMethodNotSupported", resourceCulture);
            }
        }

        public static string PaymentMethodUnchanged {
            get {
                return ResourceManager.GetString("PaymentMethodUnchanged", resourceCulture);
            }
        }

        public static string Pong {
            get {
                return ResourceManager.GetString("Pong", resourceCulture);
            }
        }

        public static string QuantityMissing {
            get {
                return ResourceManager.GetString("QuantityMissing", resourceCulture);
            }
        }

        public static string RegistrationCancellationCompleteBody {
            get {
                return ResourceManager.GetString("RegistrationCancellationCompleteBody", resourceCulture);
            }
        }

        public static string RegistrationCancellationCompleteHeader {
            get {
                return ResourceManager.GetString("RegistrationCancellationCompleteHeader", resourceCulture);
            }
        }

        public static string RegistrationError {
            get {
                return ResourceManager.GetString("RegistrationError", resourceCulture);
            }
        }

        public static string RegistrationLevelCancelled {
            get {
                return ResourceManager.GetString("RegistrationLevelCancelled", resourceCulture);
            }
        }

        public static string RegistrationLevelChangedBarredBody {
            get {
                return ResourceManager.GetString("RegistrationLevelChangedBarredBody", resourceCulture);
            }
        }

        public static string RegistrationLevelChangedBarredByMainPersonBody {
            get {
                return ResourceManager.GetString("RegistrationLevelChangedBarredByMainPersonBody", resourceCulture);
            }
        }

        public static string RegistrationLevelChangedBarredHeader {
            get {
                return ResourceManager.GetString("RegistrationLevelChangedBarredHeader", resourceCulture);
            }
        }

        public static string RegistrationLevelChangedNotBookableBody {
            get {
                return ResourceManager.GetString("RegistrationLevelChangedNotBookableBody", resourceCulture);
            }
        }

        public static string RegistrationLevelChangedNotBookableHeader {
            get {
                return ResourceManager.GetString("RegistrationLevelChangedNotBookableHeader", resourceCulture);
            }
        }

        public static string RegistrationLevelChangedSoldOutBody {
            get {
                return ResourceManager.GetString("RegistrationLevelChangedSoldOutBody", resourceCulture);
            }
        }

        public static string RegistrationLevelChangedSoldOutHeader {
            get {
                return ResourceManager.GetString("RegistrationLevelChangedSoldOutHeader", resourceCulture);
            }
        }

        public static string RegistrationLevelMissing {
            get {
                return ResourceManager.GetString("RegistrationLevelMissing", resourceCulture);
            }
        }

        public static string RegistrationLevelNormal {
            get {
                return ResourceManager.GetString("RegistrationLevelNormal", resourceCulture);
            }
        }

        public static string RegistrationLevelProspectiveBuyer {
            get {
                return ResourceManager.GetString("RegistrationLevelProspectiveBuyer", resourceCulture);
            }
        }

        public static string RegistrationLevelReservation {
            get {
                return ResourceManager.GetString("RegistrationLevelReservation", resourceCulture);
            }
        }

        public static string RegistrationLevelSkip {
            get {
                return ResourceManager.GetString("RegistrationLevelSkip", resourceCulture);
            }
        }

        public static string RegistrationLevelWaitingList {
            get {
                return ResourceManager.GetString("RegistrationLevelWaitingList", resourceCulture);
            }
        }

        public static string RegistrationNotCancelable {
            get {
                return ResourceManager.GetString("RegistrationNotCancelable", resourceCulture);
            }
        }

        public static string RegistrationOfflineCancelable {
            get {
                return ResourceManager.GetString("RegistrationOfflineCancelable", resourceCulture);
            }
        }

        public static string RegistrationOfflineWithdrawable {
            get {
                return ResourceManager.GetString("RegistrationOfflineWithdrawable", resourceCulture);
            }
        }

        public static string RepeatedCourseSeriesRegistrationBody {
            get {
                return ResourceManager.GetString("RepeatedCourseSeriesRegistrationBody", resourceCulture);
            }
        }

        public static string RepeatedCourseSeriesRegistrationHeader {
            get {
                return ResourceManager.GetString("RepeatedCourseSeriesRegistrationHeader", resourceCulture);
            }
        }

        public static string ReplacedMainBankAccountBody {
            get {
                return ResourceManager.GetString("ReplacedMainBankAccountBody", resourceCulture);
            }
        }

        public static string ReplacedMainBankAccountHeader {
            get {
                return ResourceManager.GetString("ReplacedMainBankAccountHeader", resourceCulture);
            }
        }

        public static string ReservationAccessCodeDoesNotAllowWaitingList {
            get {
                return ResourceManager.GetString("ReservationAccessCodeDoesNotAllowWaitingList", resourceCulture);
            }
        }

        public static string ReservationCancellationCompleteBody {
            get {
                return ResourceManager.GetString("ReservationCancellationCompleteBody", resourceCulture);
            }
        }

        public static string ReservationCancellationCompleteHeader {
            get {
                return ResourceManager.GetString("ReservationCancellationCompleteHeader", resourceCulture);
            }
        }

        public static string ReservationConfirmedBody {
            get {
                return ResourceManager.GetString("ReservationConfirmedBody", resourceCulture);
            }
        }

        public static string ReservationConfirmedHeader {
            get {
                return ResourceManager.GetString("ReservationConfirmedHeader", resourceCulture);
            }
        }

        public static string ReservationMissing {
            get {
                return ResourceManager.GetString("ReservationMissing", resourceCulture);
            }
        }

        public static string ReservationProcessedConfirmationSentBody {
            get {
                return ResourceManager.GetString("ReservationProcessedConfirmationSentBody", resourceCulture);
            }
        }

        public static string ReservationProcessedConfirmationSentHeader {
            get {
                return ResourceManager.GetString("ReservationProcessedConfirmationSentHeader", resourceCulture);
            }
        }

        public static string ReservationRequestConfirmationSentBody {
            get {
                return ResourceManager.GetString("ReservationRequestConfirmationSentBody", resourceCulture);
            }
        }

        public static string ReservationRequestConfirmationSentHeader {
            get {
                return ResourceManager.GetString("ReservationRequestConfirmationSentHeader", resourceCulture);
            }
        }

        public static string SkipAutoConfirmationBody {
            get {
                return ResourceManager.GetString("SkipAutoConfirmationBody", resourceCulture);
            }
        }

        public static string SkipAutoConfirmationHeader {
            get {
                return ResourceManager.GetString("SkipAutoConfirmationHeader", resourceCulture);
            }
        }

        public static string SubModulesIncomplete {
            get {
                return ResourceManager.GetString("SubModulesIncomplete", resourceCulture);
            }
        }

        public static string SubModulesMissing {
            get {
                return ResourceManager.GetString("SubModulesMissing", resourceCulture);
            }
        }

        public static string SubModulesOverBooked {
            get {
                return ResourceManager.GetString("SubModulesOverBooked", resourceCulture);
            }
        }

        public static string TreatMainPersonAsCompanyBody {
            get {
                return ResourceManager.GetString("TreatMainPersonAsCompanyBody", resourceCulture);
            }
        }

        public static string TreatMainPersonAsCompanyHeader {
            get {
                return ResourceManager.GetString("TreatMainPersonAsCompanyHeader", resourceCulture);
            }
        }

        public static string UpgradeBaseRegistrationNotFoundBody {
            get {
                return ResourceManager.GetString("UpgradeBaseRegistrationNotFoundBody", resourceCulture);
            }
        }

        public static string UpgradeInconsistentRegistrationLevel {
            get {
                return ResourceManager.GetString("UpgradeInconsistentRegistrationLevel", resourceCulture);
            }
        }

        public static string UpgradeSkipExistingPersonBody {
            get {
                return ResourceManager.GetString("UpgradeSkipExistingPersonBody", resourceCulture);
            }
        }

        public static string UpgradeSkipExistingPersonHeader {
            get {
                return ResourceManager.GetString("UpgradeSkipExistingPersonHeader", resourceCulture);
            }
        }

        public static string UserAccountCorruptedBody {
            get {
                return ResourceManager.GetString("UserAccountCorruptedBody", resourceCulture);
            }
        }

        public static string UserAccountCorruptedHeader {
            get {
                return ResourceManager.GetString("UserAccountCorruptedHeader", resourceCulture);
            }
        }

        public static string UserAccountIdMismatch {
            get {
                return ResourceManager.GetString("UserAccountIdMismatch", resourceCulture);
            }
        }

        public static string UserAccountMissingBody {
            get {
                return ResourceManager.GetString("UserAccountMissingBody", resourceCulture);
            }
        }

        public static string UserAccountNotEnoughRights {
            get {
                return ResourceManager.GetString("UserAccountNotEnoughRights", resourceCulture);
            }
        }

        public static string UserAccountNotFoundBody {
            get {
                return ResourceManager.GetString("UserAccountNotFoundBody", resourceCulture);
            }
        }

        public static string ValidationInclusiveBetween {
            get {
                return ResourceManager.GetString("ValidationInclusiveBetween", resourceCulture);
            }
        }
    }
}
