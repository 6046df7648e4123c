/*
 * Collects the names the service layer refers to as strings or enums: mail template file names,
 * numbered script names, and SQL template names grouped by folder, plus two small enums. Nothing
 * here has behavior; the values only name files or resources, so a changed value no longer names
 * the same one. Every string is a const, so its value is copied into each compiled caller, and
 * callers in other assemblies keep the old value until they are rebuilt. The SQL template names
 * live in nested static classes, each with a Folder value beside its entry names.
 */
namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Each value is a template file name ending in .tmpl, but the constant name does not always
	/// mirror the file name, so search by value when locating a file; for example
	/// NewRegistrationTemplate holds registration_log.tmpl and RequestMandateTemplate holds
	/// booking_mandate.tmpl.
	/// </summary>
	public static class MailTemplateNames
	{
		public const string GeneralTemplate = "general.tmpl";

		/// <summary>
		/// The four password-reset names differ only in suffix: none for the plain file, then
		/// _lecturer, _branch and _org for the Lecturer, Branch and Organization constants.
		/// </summary>
		public const string ResetPasswordTemplate = "reset_password.tmpl";

		public const string ResetLecturerPasswordTemplate = "reset_password_lecturer.tmpl";

		public const string ResetBranchPasswordTemplate = "reset_password_branch.tmpl";

		public const string ResetOrganizationPasswordTemplate = "reset_password_org.tmpl";

		/// <summary>
		/// The request-login names use the same lecturer, branch and org split as the reset names,
		/// but here the kind sits before _login rather than after _password.
		/// </summary>
		public const string RequestLecturerLoginTemplate = "request_lecturer_login.tmpl";

		public const string RequestBranchLoginTemplate = "request_branch_login.tmpl";

		public const string RequestOrganizationLoginTemplate = "request_org_login.tmpl";

		/// <summary>
		/// RequestUserDeleteUserTemplate is the RequestUserDeleteTemplate file name with one more
		/// _user suffix, so these are two separate files with easily confused names.
		/// </summary>
		public const string RequestUserDeleteTemplate = "request_user_delete.tmpl";

		public const string RequestUserDeleteUserTemplate = "request_user_delete_user.tmpl";

		/// <summary>
		/// The second verify-mail file name is the first with _confirmation added.
		/// </summary>
		public const string VerifyMailTemplate = "verify_mail.tmpl";

		public const string VerifyMailConfirmationTemplate = "verify_mail_confirmation.tmpl";

		/// <summary>
		/// The constant says registration but the file ends in _log, like the other *_log.tmpl
		/// names such as booking_log and attachment_log.
		/// </summary>
		public const string NewRegistrationTemplate = "registration_log.tmpl";

		public const string UserAccountChangedLogTemplate = "useraccount_changed_log.tmpl";

		/// <summary>
		/// The Supervised variant is the booking confirmation file name with _supervised appended.
		/// </summary>
		public const string BookingConfirmationTemplate = "booking_confirmation.tmpl";

		public const string BookingConfirmationSupervisedTemplate = "booking_confirmation_supervised.tmpl";

		public const string BookingXmlTemplate = "booking_xml.tmpl";

		public const string BookingCancellationTemplate = "booking_cancellation.tmpl";

		public const string BookingProtocolTemplate = "booking_protocol.tmpl";

		public const string BookingLogTemplate = "booking_log.tmpl";

		/// <summary>
		/// The four attachment log names differ only in the word before _log: none, info, user and
		/// general.
		/// </summary>
		public const string AttachmentLogTemplate = "attachment_log.tmpl";

		public const string AttachmentInfoLogTemplate = "attachment_info_log.tmpl";

		public const string AttachmentUserLogTemplate = "attachment_user_log.tmpl";

		public const string AttachmentGeneralLogTemplate = "attachment_general_log.tmpl";

		/// <summary>
		/// The lecturer document and billing constants drop the Template suffix most names here
		/// carry, yet hold the same kind of .tmpl file name.
		/// </summary>
		public const string LecturerApprovedDocument = "lecturer_approved_document.tmpl";

		public const string LecturerBillingRequest = "lecturer_billing_request.tmpl";

		/// <summary>
		/// The "Cyvivan" variants are separate files sent alongside the plain ones, so both names
		/// must resolve to existing templates.
		/// </summary>
		public const string LecturerBillingRequestCyvivan = "lecturer_billing_request_cyvivan.tmpl";

		public const string LecturerBillingResponse = "lecturer_billing_response.tmpl";

		public const string LecturerBillingResponseCyvivan = "lecturer_billing_response_cyvivan.tmpl";

		public const string BookingChangePaymentLogTemplate = "booking_change_payment_log.tmpl";

		/// <summary>
		/// The three waiting-list upgrade constants are named UpgradeWl*, but their files carry a
		/// booking_ prefix: booking_upgrade_wl_notification, _confirmation and _log.
		/// </summary>
		public const string UpgradeWlNotification = "booking_upgrade_wl_notification.tmpl";

		public const string UpgradeWlConfirmation = "booking_upgrade_wl_confirmation.tmpl";

		public const string UpgradeWlLog = "booking_upgrade_wl_log.tmpl";

		/// <summary>
		/// Reservation request, confirmation and cancellation each come as three files, a plain
		/// one, a variant one and a _log one; here the constant says Requested while the file says
		/// request.
		/// </summary>
		public const string ReservationRequestedTemplate = "reservation_request.tmpl";

		public const string ReservationRequestedCyvivanTemplate = "reservation_request_cyvivan.tmpl";

		public const string ReservationRequestedLogTemplate = "reservation_request_log.tmpl";

		public const string ReservationConfirmTemplate = "reservation_confirmation.tmpl";

		public const string ReservationConfirmCyvivanTemplate = "reservation_confirmation_cyvivan.tmpl";

		public const string ReservationConfirmLogTemplate = "reservation_confirmation_log.tmpl";

		/// <summary>
		/// ReservationCheckLogTemplate has only a log file, with no plain or variant counterpart
		/// among these names.
		/// </summary>
		public const string ReservationCheckLogTemplate = "reservation_check_log.tmpl";

		/// <summary>
		/// Registration cancellation and reservation cancellation are separate families: the
		/// registration files add _log, _user and _organizer, while the reservation ones, listed
		/// right after, add a variant and _log.
		/// </summary>
		public const string ReservationCancellationTemplate = "reservation_cancellation.tmpl";

		public const string RegistrationCancellationTemplate = "registration_cancellation.tmpl";

		public const string RegistrationCancellationLogTemplate = "registration_cancellation_log.tmpl";

		public const string RegistrationCancellationUserTemplate = "registration_cancellation_user.tmpl";

		public const string RegistrationCancellationOrganizerTemplate = "registration_cancellation_organizer.tmpl";

		public const string ReservationCancellationCyvivanTemplate = "reservation_cancellation_cyvivan.tmpl";

		public const string ReservationCancellationLogTemplate = "reservation_cancellation_log.tmpl";

		/// <summary>
		/// The e-payment names run reminder, last reminder, confirmation and log, all with the
		/// epayment_ prefix.
		/// </summary>
		public const string EpaymentReminderTemplate = "epayment_reminder.tmpl";

		public const string EpaymentLastReminderTemplate = "epayment_last_reminder.tmpl";

		public const string EpaymentConfirmationTemplate = "epayment_confirmation.tmpl";

		public const string EpaymentLogTemplate = "epayment_log.tmpl";

		public const string BookingConfirmationPortalOverviewTemplate = "booking_confirmation_portal_overview.tmpl";

		/// <summary>
		/// Course requests and lecturer applications each have three files: a confirmation, a
		/// _lecturer file and a _log file.
		/// </summary>
		public const string CourseRequestConfirmationTemplate = "course_request_confirmation.tmpl";

		public const string CourseRequestLogTemplate = "course_request_log.tmpl";

		public const string CourseRequestLecturerTemplate = "course_request_lecturer.tmpl";

		public const string LecturerApplicationConfirmationTemplate = "lecturer_application_confirmation.tmpl";

		public const string LecturerApplicationLecturerTemplate = "lecturer_application_lecturer.tmpl";

		public const string LecturerApplicationLogTemplate = "lecturer_application_log.tmpl";

		public const string LecturerAccountChangedTemplate = "lecturer_account_changed.tmpl";

		/// <summary>
		/// The bulk_ names share topics with the BulkNotifications SQL names further down, such as
		/// Reminder, ReminderOnline, CourseCancelDate and UpgradeWaitingList, but not one to one:
		/// there is no bulk mail name for OnlineAccess or PromotionCode.
		/// </summary>
		public const string BulkReminderTemplate = "bulk_reminder.tmpl";

		public const string BulkReminderZurpTemplate = "bulk_reminder_zurp.tmpl";

		public const string BulkReminderOnlineTemplate = "bulk_reminder_online.tmpl";

		/// <summary>
		/// Both feedback file names end in _001, and the matching SQL name FeedbackAnalysis001
		/// carries the same number; the analysis constant points at a file named results, not
		/// analysis.
		/// </summary>
		public const string BulkFeedbackRequestTemplate = "bulk_feedback_request_001.tmpl";

		public const string BulkFeedbackAnalysisTemplate = "bulk_feedback_results_001.tmpl";

		public const string BulkCourseCancelDateTemplate = "bulk_course_cancel_date.tmpl";

		public const string BulkTestPushTemplate = "bulk_test_push.tmpl";

		public const string BulkUpgradeWaitingListTemplate = "bulk_upgrade_waitinglist.tmpl";

		public const string BulkRegisterToSubsequentCourseTemplate = "bulk_register_subsequent_course.tmpl";

		public const string BulkChatNotificationTemplate = "bulk_chat_notification.tmpl";

		/// <summary>
		/// BulkLogTemplate is the only bulk name ending in _log.
		/// </summary>
		public const string BulkLogTemplate = "bulk_log.tmpl";

		/// <summary>
		/// The last three bulk constants drop the Template suffix but hold .tmpl file names like
		/// the rest.
		/// </summary>
		public const string BulkLecturerContractReleased = "bulk_lecturer_contract_released.tmpl";

		public const string BulkPushCourseLecturer = "bulk_push_by_course_lecturer.tmpl";

		public const string BulkPushByCourseDate = "bulk_push_by_course_date.tmpl";

		/// <summary>
		/// Same pairing as the verify-mail names: the second file adds _confirmation.
		/// </summary>
		public const string NewsletterDOI = "newsletter_doi.tmpl";

		public const string NewsletterDOIConfirmation = "newsletter_doi_confirmation.tmpl";

		/// <summary>
		/// Like RequestMandateTemplate here, OrderStatisticsTemplate below uses a booking_ file
		/// name that its constant name does not hint at.
		/// </summary>
		public const string RequestMandateTemplate = "booking_mandate.tmpl";
		/// <summary>
		/// One confirmation covers a coupon; turning a balance into a coupon has its own
		/// confirmation and log files.
		/// </summary>
		public const string CouponConfirmationTemplate = "coupon_confirmation.tmpl";
		public const string BalanceToCouponConfirmationTemplate = "balance_to_coupon_confirmation.tmpl";
		public const string BalanceToCouponLogTemplate = "balance_to_coupon_log.tmpl";
		public const string OrderStatisticsTemplate = "booking_statistics.tmpl";
		public const string V2GRequestCourse = "v2g_request_course.tmpl";
	}

	/// <summary>
	/// The members take the implicit values 0 to 3 in declaration order, so Invalid is 0 and also
	/// default(MandateValidationResult); an unset field reads as Invalid, and inserting or
	/// reordering members changes the number behind each later member in any stored or serialized
	/// value.
	/// </summary>
	public enum MandateValidationResult
	{
		Invalid,
		Missing,
		Expired,
		Valid
	}

	/// <summary>
	/// Guest is 0 and so the default value; Branch is 1.
	/// </summary>
	public enum PersonSearchMode
	{
		Guest,
		Branch
	}

	/// <summary>
	/// Every value except BULK_VALIDATION_PATTERN starts with a two-digit prefix, giving the order
	/// 01 to 05 under an ordinal string sort.
	/// </summary>
	public static class ScriptNames
	{
		public const string COURSE_PRE = "01-CoursePre";
		public const string COURSE_POST = "02-CoursePost";

		/// <summary>
		/// This value has no prefix and occurs inside the 03- name below and in no other value
		/// here, so a substring match on it finds only that script among these constants.
		/// </summary>
		public const string BULK_VALIDATION_PATTERN = "BulkValidation";
		public const string BULK_VALIDATION_WAITING_LIST_UPGRADE = "03-BulkValidation_WaitingListUpgrade";
		public const string SETTINGS_POST = "04-SettingsPost";
		public const string CANCELLATION_TERMS = "05-CancellationTerms";
	}

	/// <summary>
	/// Several names repeat across groups, for example CourseDates in Attendances and
	/// CourseDetailsGroup, so a name is distinct only together with its group's Folder.
	/// </summary>
	public static class SqlTemplateNames
	{
		public static class Attendances
		{
			public const string Folder = "Attendances";
			public const string CourseDates = "CourseDates";
			public const string Attendees = "Attendees";
			public const string AttendanceDetails = "AttendanceDetails";
			public const string PresentReasons = "PresentReasons";
			public const string AbsentReasons = "AbsentReasons";
			public const string MoodleSelfEnrollmentToken = "MoodleSelfEnrollmentToken";
		}
		/// <summary>
		/// Booking and UserAccount hold the same three dynamic-data values, SetDynamicData,
		/// GetDynamicData and DynamicDataParamsList, told apart only by Folder; the constant
		/// ParamListDynamicData does not spell its value.
		/// </summary>
		public static class Booking
		{
			public const string Folder = "Booking";
			public const string SetDynamicData = "SetDynamicData";
			public const string GetDynamicData = "GetDynamicData";
			public const string ParamListDynamicData = "DynamicDataParamsList";
			public const string ValidateDynamicData = "ValidateDynamicData";
		}

		/// <summary>
		/// Some values differ from their constant names: FeedbackRequest is Feedback,
		/// PromotionCodeReactivate is PromotionCode, and FeedbackAnalysis keeps a 001 suffix.
		/// </summary>
		public static class BulkNotifications
		{
			public const string Folder = "BulkNotifications";
			public const string FeedbackRequest = "Feedback";
			public const string FeedbackAnalysis = "FeedbackAnalysis001";
			public const string Reminder = "Reminder";
			public const string ReminderOnline = "ReminderOnline";
			public const string OnlineAccess = "OnlineAccess";
			public const string CourseCancelDate = "CourseCancelDate";
			public const string UpgradeWaitingList = "UpgradeWaitingList";
			public const string RegisterToSubsequentCourse = "RegisterToSubsequentCourse";
			public const string RegisterToSubsequentCourseV2 = "RegisterToSubsequentCourseV2";
			public const string PromotionCodeReactivate = "PromotionCode";
			public const string ChatNotificationEmail = "ChatNotificationEmail";
			public const string LecturerContractReleased = "LecturerContractReleased";
			public const string PushByCourseLecturer = "PushByCourseLecturer";
			public const string PushByCourseDate = "PushByCourseDate";
		}

		/// <summary>
		/// The folder value is Categories, CategoryStaffer holds CategoryStaff, and DynamicContent
		/// repeats the value used in CourseDetailsGroup.
		/// </summary>
		public static class CategoriesGroup
		{
			public const string Folder = "Categories";
			public const string Categories = "Categories";
			public const string CategoryStaffer = "CategoryStaff";
			public const string QualificationsById = "QualificationsById";
			public const string DynamicContent = "DynamicContent";
		}

		public static class Chat
		{
			public const string Folder = "Chat";
			public const string GetPersonChannels = "GetPersonChannels";
			public const string GetLecturerChannels = "GetLecturerChannels";
			public const string GetStafferChannels = "GetStafferChannels";
			public const string GetUserAliases = "GetUserAliases";
		}

		public static class ConditionalCourseLookup
		{
			public const string Folder = "ConditionalCourseLookup";
			public const string CheckRegistrationToPredecessor = "CheckRegistrationToPredecessor";
		}

		/// <summary>
		/// DynamicDataMeta holds DynamicFieldsMetadata, another constant whose name is not its
		/// value.
		/// </summary>
		public static class Config
		{
			public const string Folder = "Config";
			public const string ComboboxItems = "ComboboxItems";
			public const string DynamicDataMeta = "DynamicFieldsMetadata";
			public const string DiscountDetails = "DiscountDetails";
			public const string TenantMappings = "TenantMappings";
			public const string TaxRates = "TaxRates";
		}

		/// <summary>
		/// Contacts and Images share one layout: an All name, Post names whose values drop Post,
		/// and Var names whose values drop Var, such as VarGetContacts holding GetContacts.
		/// </summary>
		public static class Contacts
		{
			public const string Folder = "Contacts";
			public const string AllContacts = "AllContacts";
			public const string PostDiffContact = "DiffContacts";
			public const string PostFullContact = "FullContacts";
			public const string VarGetContacts = "GetContacts";
			public const string VarContactExportFilter = "ContactExportFilter";
			public const string VarDiffContactExportFilter = "DiffContactExportFilter";
			public const string VarFullContactExportFilter = "FullContactExportFilter";
		}

		/// <summary>
		/// Folder and CourseDetails share the value CourseDetails, and CourseReportConstraints,
		/// CourseOnlineAccess and CourseVenues hold values equal to names in LecturersGroup,
		/// BulkNotifications and InfoScreen.
		/// </summary>
		public static class CourseDetailsGroup
		{
			public const string Folder = "CourseDetails";
			public const string CourseDetails = "CourseDetails";
			public const string CourseDates = "CourseDates";
			public const string CourseFees = "CourseFees";
			public const string CourseLecturers = "CourseLecturers";
			public const string CourseLecturersQualifications = "CourseLecturersQualifications";
			public const string CourseVenues = "CourseVenues";
			public const string CourseCategories = "CourseCategories";
			public const string CoursePortalCategories = "CoursePortalCategories";
			public const string CourseExtraCategories = "CourseExtraCategories";
			public const string CourseTargetGroups = "CourseTargetGroups";
			public const string CourseTags = "CourseTags";
			public const string CourseOptionalItems = "CourseOptionalItems";
			public const string CourseSearchItems = "CourseSearchItems";
			public const string CourseAlternatives = "CourseAlternatives";
			public const string CoursePaymentSchedules = "CoursePaymentSchedules";
			public const string CourseDocuments = "CourseDocuments";
			public const string CourseDiscounts = "CourseDiscounts";
			public const string CourseDbChangeAction = "CourseDbChangeAction";
			public const string CourseCustomDiscounts = "CourseCustomDiscounts";
			public const string CourseCheckVisibility = "CourseCheckVisibility";
			public const string DynamicContent = "DynamicContent";
			public const string LocalizedContents = "LocalizedContents";
			public const string CourseValidationOptions = "CourseValidationOptions";
			public const string CoursePromotions = "CoursePromotions";
			public const string CourseReportConstraints = "ReportConstraints";
			public const string CourseOnlineAccess = "OnlineAccess";
			public const string DynamicDataMails = "DynamicDataMails";
			public const string CourseVariations = "CourseVariations";
			public const string CourseCooperations = "CourseCooperations";
			public const string CourseStaffers = "CourseStaffers";
			public const string CourseCooperationsTags = "CourseCooperationsTags";
		}

		public static class CourseStatusGroup
		{
			public const string Folder = "CourseStatus";
			public const string CourseStatusDerived = "CourseStatusDerived";


		}

		/// <summary>
		/// The folder value is Export_v2, so the class name does not give the folder.
		/// </summary>
		public static class ExportGroup
		{
			public const string Folder = "Export_v2";
			public const string FullCourse = "FullCourse";
			public const string DropCourseIds = "DropCourseIds";
			public const string CollectCourseIds = "CollectCourseIds";
			public const string FullExportCourseId = "FullExportCourseId";
			public const string DiffExportCourseId = "DiffExportCourseId";
			public const string ExportCourseId = "ExportCourseId";
			public const string ComputeCourseModules = "ComputeCourseModules";
		}

		public static class Hooks
		{
			public const string Folder = "Hooks";
			public const string OnPlaceOrder = "OnPlaceOrder";
		}

		public static class Images
		{
			public const string Folder = "Images";
			public const string AllImages = "AllImages";
			public const string PostDiffImage = "DiffImage";
			public const string PostFullImage = "FullImage";
			public const string VarGetImages = "GetImages";
			public const string VarImageExportFilter = "ImageExportFilter";
			public const string VarDiffImageExportFilter = "DiffImageExportFilter";
			public const string VarFullImageExportFilter = "FullImageExportFilter";
		}

		public static class InfoScreen
		{
			public const string Folder = "InfoScreen";
			public const string CourseDateDetails = "CourseDateDetails";
			public const string CourseVenueDetails = "CourseVenueDetails";
			public const string CourseVenues = "CourseVenues";
		}

		/// <summary>
		/// LecturerIdVar holds LecturerId without Var; CourseConstraint and GetNotifications match
		/// values in OrganizationsGroup and UserAccount, and the date-data trio follows the Get,
		/// Set and ParamsList shape of the dynamic-data names.
		/// </summary>
		public static class LecturersGroup
		{
			public const string Folder = "Lecturers";
			public const string Lecturers = "Lecturers";
			public const string LecturerIdVar = "LecturerId";
			public const string CourseConstraint = "CourseConstraint";
			public const string CourseConstraintAll = "CourseConstraintAll";
			public const string CourseConstraintPlanning = "CourseConstraintPlanning";
			public const string CourseConstraintPlanningReadOnly = "CourseConstraintPlanningReadOnly";
			public const string ReportConstraints = "ReportConstraints";
			public const string SearchByQualification = "SearchByQualification";
			public const string GetDateData = "GetDateData";
			public const string SetDateData = "SetDateData";
			public const string ParamsListDateData = "DateDataParamsList";
			public const string BillableDates = "BillableDates";
			public const string GetNotifications = "GetNotifications";
			public const string CheckExisitingContract = "CheckExistingContract";
		}
		/// <summary>
		/// CustomLoginDefault holds CustomLogin; the Default in the constant name is not part of
		/// the value.
		/// </summary>
		public static class Login
		{
			public const string Folder = "Login";
			public const string GetExtraData = "GetExtraData";

			public const string CustomLoginDefault = "CustomLogin";
		}

		public static class Mailing
		{
			public const string Folder = "Mailing";
			public const string HighlightCourses = "HighlightCourses";
			public const string HighlightCoursesUser = "HighlightCoursesUser";
			public const string DynamicData = "DynamicData";
		}

		public static class Maintenance
		{
			public const string Folder = "Maintenance";
			public const string Cleanup = "Cleanup";
		}

		public static class NotificationRecipients
		{
			public const string Folder = "NotificationRecipients";
			public const string NotificationRecpients = "NotificationRecpients";
		}

		/// <summary>
		/// CourseContraint holds CourseConstraint, the same value as
		/// LecturersGroup.CourseConstraint.
		/// </summary>
		public static class OrganizationsGroup
		{
			public const string Folder = "Organizations";
			public const string AllOrganizationIds = "AllOrganizationIds";
			public const string CourseContraint = "CourseConstraint";
		}

		public static class PortalGroup
		{
			public const string Folder = "Portal";

			public const string AllPortalRegistrations = "AllPortalRegistrations";
		}

		public static class RandomGroup
		{
			public const string Folder = "Random";

			public const string RandomCourseId = "RandomCourseId";
		}

		public static class SearchBankGroup
		{
			public const string Folder = "SearchBank";
			public const string SearchAccountHolder = "SearchAccountHolder";
			public const string SearchAccountHolderContactEntries = "SearchAccountHolderContactEntries";
			public const string SearchBanks = "SearchBanks";
		}

		public static class SearchCourse
		{
			public const string Folder = "SearchCourse";
			public const string SearchCourses = "SearchCourses";
		}

		/// <summary>
		/// VarSearchPersonSubselect and SearchPersonSubselect hold the same value, so they are
		/// interchangeable wherever only the string matters; the Staff names repeat the plain ones
		/// with a Staff prefix.
		/// </summary>
		public static class SearchPersonGroup
		{
			public const string Folder = "SearchPerson";
			public const string SearchPerson = "SearchPerson";
			public const string SearchPersonContactInformation = "SearchPersonContactInformation";
			public const string SearchPersonRelationIds = "SearchPersonRelationIds";
			public const string SearchPersonSubselect = "SearchPersonSubselect";
			public const string StaffSearchPerson = "StaffSearchPerson";
			public const string StaffSearchPersonContactInformation = "StaffSearchPersonContactInformation";
			public const string VarSearchPersonSubselect = "SearchPersonSubselect";
			public const string VarStaffSearchPersonSubselect = "StaffSearchPersonSubselect";
			public const string AlternativeSearchPerson = "AlternativeSearchPerson";
		}

		public static class StafferGroup
		{
			public const string Folder = "Staffer";
			public const string LecturerContractsConstraint = "LecturerContractsConstraint";
		}

		public static class Trigger
		{
			public const string Folder = "Trigger";
			public const string GlobalSetup = "GlobalSetup";
			public const string MergePerson = "MergePerson";
			public const string FotoAudit = "FotoAudit";
		}

		/// <summary>
		/// The order-history pair differs only by Online and Offline; GetNotifications repeats the
		/// LecturersGroup value.
		/// </summary>
		public static class UserAccount
		{
			public const string Folder = "UserAccount";
			public const string SetSurvey = "SetSurvey";
			public const string GetSurvey = "GetSurvey";
			public const string SetDynamicData = "SetDynamicData";
			public const string GetDynamicData = "GetDynamicData";
			public const string ParamListDynamicData = "DynamicDataParamsList";
			public const string SetNewsletter = "SetNewsletter";
			public const string OrderHistoryOnlineConstraint = "OrderHistoryOnlineConstraint";
			public const string OrderHistoryOfflineConstraint = "OrderHistoryOfflineConstraint";
			public const string OrderDetailsHistory = "OrderDetailsHistory";
			public const string GetNotifications = "GetNotifications";
			public const string AdditionalDiscounts = "AdditionalDiscounts";
			public const string GetInvoiceData = "GetInvoiceData";
		}

		public static class V2GCooperation
		{
			public const string Folder = "V2GCooperation";
			public const string ExportLocalRegistrations = "ExportLocalRegistrations";
		}

		/// <summary>
		/// Unlike the other groups these are upper-case constants with PascalCase values; nine end
		/// in _VAR and four do not, and IS_SUBMODULE_VAR holds SubModuleQuery rather than a value
		/// taken from its name.
		/// </summary>
		public static class Variables
		{
			public const string Folder = "Variables";

			/// <summary>
			/// The four course-id values differ only by the endings Where, WhereRaw and WhereId.
			/// </summary>
			public const string COURSE_ID_VAR = "CourseId";
			public const string COURSE_ID_WHERE_VAR = "CourseIdWhere";
			public const string COURSE_ID_WHERE_RAW_VAR = "CourseIdWhereRaw";
			public const string COURSE_ID_WHERE_ID_VAR = "CourseIdWhereId";
			public const string EXPORT_TARGET_VAR = "ExportTarget";

			public const string SUBMODULE_VAR = "SubModule";
			public const string SUBMODULE_DATA_VAR = "SubModuleData";
			public const string IS_DIFF_EXPORT_VAR = "IsDiffExport";
			public const string IS_SUBMODULE_VAR = "SubModuleQuery";
			public const string HAS_COMPUTEDMODULES = "HasComputedModules";
			public const string HAS_SUBMODULE_DATA = "HasSubModuleData";

			public const string IS_PRIVORIA5 = "IsPrivoria5";
			public const string IDS = "IDs";

		}

		public static class Venues
		{
			public const string Folder = "Venues";

			public const string AllVenues = "AllVenues";
		}

		/// <summary>
		/// The constant names shorten PrepareCandidatesDiff and PersistCandidatesDiff to PreDiff
		/// and PostDiff.
		/// </summary>
		public static class WaitingListNotifications
		{
			public const string Folder = "WaitingListNotifications";

			public const string PreDiff = "PrepareCandidatesDiff";
			public const string GetCandidates = "GetCandidates";
			public const string PostDiff = "PersistCandidatesDiff";
		}
	}
}
