/*
 * Defines the serializable request and response contracts for a ServiceStack service that exports
 * course and image data, sends notifications, handles feedback questionnaires, and reads or writes
 * course dates, attendances and lecturer accounts. Each request class names its response type
 * through the generic argument of its base class, such as RequestBase, ExportRequestBase or
 * AuthenticatedRequest, and routes and MqRequest attributes control how it is reached.
 * CourseExportResponse holds the exported entity lists and splits them into packages for sending.
 * The shared base ImportApiResponseBase adds a Success flag and a Message to the course, image and
 * push notification results.
 */
namespace cyvivan.Connect.ServiceModel
{
	using System;
	using System.Collections.Generic;

	using System.Runtime.Serialization;
	using ServiceStack;

	/// <summary>
	/// CourseExportResponse
	/// </summary>
	[DataContract]
	public class CourseExportResponse
		: ExportResponseBase
			, IHasExecutionStats
	{
		/// <summary>
		/// However many categories there are, ComputeNumberOfChucks counts them all as a single
		/// package.
		/// </summary>
		[ApiMember(Name = "Categories", DataType = ("Category"))]
		[DataMember]
		public List<Category> Categories { get; set; }

		/// <summary>
		/// CourseDetails, Lecturers, Venues, CourseStatuses and Organizations are each split into
		/// packages of at most packageSize items by ComputeNumberOfChucks.
		/// </summary>
		[ApiMember(Name = "CourseDetails", DataType = ("List of CourseDetails"))]
		[DataMember]
		public List<CourseDetails> CourseDetails { get; set; }

		/// <summary>
		/// DataMember has no Name here, so the serialized name is the property name,
		/// CourseStatuses. The ApiMember name only affects the API metadata.
		/// </summary>
		[ApiMember(Name = "EventStatus", DataType = ("List of CourseStatus"))]
		[DataMember]
		public List<CourseStatus> CourseStatuses { get; set; }

		[ApiMember(Name = "Lecturers", DataType = ("List of Lecturers"))]
		[DataMember]
		public List<Lecturer> Lecturers { get; set; }

		[ApiMember(Name = "Venues", DataType = ("List of Venues"))]
		[DataMember]
		public List<Venue> Venues { get; set; }

		/// <summary>
		/// Organizations are typed as Person records. They are counted in the package total like
		/// the other lists.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Organizations", Description = ("List of organizations"), IsRequired = (true), DataType = ("List<Person>"))]
		public List<Person> Organizations { get; set; }

		/// <summary>
		/// This list is serialized with the response but is not included in the package count
		/// computed by ComputeNumberOfChucks.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "UpdatedCooperationCourseIds", Description = ("List of changed coop courses"), IsRequired = (true), DataType = ("List<GlobalId>"))]
		public List<GlobalId> UpdatedCooperationCourseIds { get; set; }

		/// <summary>
		/// Stats is the backing store for the ExecutionStats property below. ExecutionStats can
		/// hold a value only while Stats is non-null.
		/// </summary>
		[ApiMember(Name = "Stats", DataType = ("CourseExportStats"), IsRequired = (true), Description = ("List of import stats. Required by API."))]
		[DataMember]
		public CourseExportStats Stats { get; set; }

		/// <summary>
		/// Holds the per-entity import results and the Success and Message fields inherited from
		/// ImportApiResponseBase.
		/// </summary>
		[ApiMember(Name = "ApiResponse", DataType = ("CourseImportApiResponse"), Description = (""))]
		[DataMember]
		public CourseImportApiResponse ApiResponse { get; set; }

		/// <summary>
		/// Implements IHasExecutionStats by forwarding to Stats.ExecutionStats. It is marked
		/// IgnoreDataMember, so it is never serialized on its own and the data travels only inside
		/// Stats. The getter returns null when Stats is null.
		/// </summary>
		[ApiMember(Name = "Stats", Description = ("Execution stats"), DataType = ("QueryExecutionStats"))]
		[IgnoreDataMember]
		public QueryExecutionStats ExecutionStats
		{
			get { return Stats == null ? null : Stats.ExecutionStats; }
			set
			{
				// When Stats is null, the assigned value is silently discarded. Stats must
				// therefore be set before ExecutionStats, or the stats are lost.
				if (Stats != null)
						Stats.ExecutionStats = value;
			}
		}

		/// <summary>
		/// Number of packages the export is sent in with at most packageSize items each: one for
		/// all categories, then the lecturers, venues, course details, course statuses and
		/// organizations in pieces.
		/// </summary>
		public int ComputeNumberOfChucks(int packageSize)
		{
			// Ceiling division gives the number of packages for a list. For example, count 250
			// with packageSize 100 gives (250 + 99) / 100 = 3, and count 0 always gives 0. A
			// packageSize of zero or less sends the whole list as one package and avoids dividing
			// by zero or by a negative number.
			int Chunks(int count) => count == 0 ? 0 : packageSize < 1 ? 1 : (count + packageSize - 1) / packageSize;

			// Null lists count as empty through the null-conditional and null-coalescing
			// operators. For example, with 5 categories, 3 lecturers, no venues, 250 details, 120
			// statuses, no organizations and packageSize 100, the total is 1 + 1 + 0 + 3 + 2 + 0 =
			// 7.
			return (Categories.IsNullOrEmpty() ? 0 : 1)
				+ Chunks(Lecturers?.Count ?? 0)
				+ Chunks(Venues?.Count ?? 0)
				+ Chunks(CourseDetails?.Count ?? 0)
				+ Chunks(CourseStatuses?.Count ?? 0)
				+ Chunks(Organizations?.Count ?? 0);
		}
	}
	
	/// <summary>
	/// CourseImportApiResponse
	/// </summary>
	[DataContract]
	public class CourseImportApiResponse
		: ImportApiResponseBase
	{
		/// <summary>
		/// Each property holds ImportStats for one entity kind from the course import. A property
		/// stays null if it is never set.
		/// </summary>
		[ApiMember(Name = "ImportCategoriesStats", DataType = ("ImportStats"), Description = (""))]
		[DataMember]
		public ImportStats ImportCategoriesStats { get; set; }

		[ApiMember(Name = "ImportCourseDetailsStats", DataType = ("ImportStats"), Description = (""))]
		[DataMember]
		public ImportStats ImportCourseDetailsStats { get; set; }

		[ApiMember(Name = "ImportLecturerStats", DataType = ("ImportStats"), Description = (""))]
		[DataMember]
		public ImportStats ImportLecturerStats { get; set; }

		[ApiMember(Name = "ImportVenueStats", DataType = ("ImportStats"), Description = (""))]
		[DataMember]
		public ImportStats ImportVenueStats { get; set; }

		[ApiMember(Name = "ImportOrganizationsStats", DataType = ("ImportStats"), Description = (""))]
		[DataMember]
		public ImportStats ImportOrganizationsStats { get; set; }
	}
	
	/// <summary>
	/// Request export of course status data using variable @sql_kurs
	/// </summary>
	[ApiAttribute(("Request export of course status data using variable @sql_kurs"))]
	[Route(("/diffstatus/export"))]
	[Route(("/diffstatus/export/{ToMqServer}/{MqPackageSize}"))]
	[DataContract]
	[MqRequest("course", false, 60000, 5)]
	public class DiffStatusExport
		: ExportRequestBase<CourseExportResponse>
	{
	}
	
	/// <summary>
	/// Request export of recently changed course data using ITEM_WEB_CHANGES-Table
	/// </summary>
	[ApiAttribute(("Request export of recently changed course data using ITEM_WEB_CHANGES-Table"))]
	[Route(("/diff/image/export"))]
	[Route(("/diff/image/export/{ToMqServer}/{MqPackageSize}"))]
	[DataContract]
	[MqRequest("course", false, 60000, 5)]
	public class DiffImageExport
		: ImageExportRequestBase
	{
	}
	
	/// <summary>
	/// Request export of image data using variable @sql_kurs
	/// </summary>
	[ApiAttribute(("Request export of image data using variable @sql_kurs"))]
	[Route(("/full/image/export"))]
	[Route(("/full/image/export/{ToMqServer}/{MqPackageSize}/{DropImages}"))]
	[DataContract]
	[MqRequest("course", false, 60000, 5)]
	public class FullImageExport
		: ImageExportRequestBase
	{
	}
	
	/// <summary>
	/// Shared base for DiffImageExport and FullImageExport. It fixes their response type to
	/// ImageExportResponse and adds the DropImages flag. Only the full export route can take
	/// DropImages from the path.
	/// </summary>
	[DataContract]
	public class ImageExportRequestBase
		: ExportRequestBase<ImageExportResponse>
	{
		/// <summary>
		/// A bool defaults to false, so folders are dropped only when a caller sets this
		/// explicitly.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "DropImages", Description = ("Drop images (=delete all folders)"), IsRequired = (true), DataType = ("bool"))]
		public bool DropImages { get; set; }
	}
	
	/// <summary>
	/// ImageExportResponse
	/// </summary>
	[DataContract]
	public class ImageExportResponse
		: ExportResponseBase
	{
		/// <summary>
		/// Carries the DropImages flag on the response side, next to the image data and stats.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "DropImages", Description = ("Drop images (=delete all folders)"), IsRequired = (true), DataType = ("bool"))]
		public bool DropImages { get; set; }

		/// <summary>
		/// The image payload the export produced.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ImageContainer", Description = ("Image Container"), IsRequired = (true), DataType = ("ImageContainer"))]
		public ImageContainer ImageContainer { get; set; }

		/// <summary>
		/// Detailed counts and durations for the image import, plus the inherited Success and
		/// Message.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ApiResponse", Description = ("Image Stats"), IsRequired = (true), DataType = ("Imagestats"))]
		public ImageImportApiResponse ApiResponse { get; set; }

		/// <summary>
		/// Aggregate image statistics, kept separately from the detailed ApiResponse numbers.
		/// </summary>
		[ApiMember(Name = "Stats", DataType = ("ImageStats"), Description = ("Stats for image import"))]
		[DataMember]
		public ImageStats Stats { get; set; }
	}
	
	/// <summary>
	/// ImageImportApiResponse
	/// </summary>
	[DataContract]
	public class ImageImportApiResponse
		: ImportApiResponseBase
			, IReturn<ImageImportApiResponse>
	{
		/// <summary>
		/// The counters and durations are plain longs that default to 0. A zero therefore cannot
		/// tell "nothing was done" apart from "not reported".
		/// </summary>
		[DataMember]
		[ApiMember(Name = "DeletedFromS3Count", Description = ("Number of files that were deleted from S3 bucket."), IsRequired = (true), DataType = ("long"))]
		public long DeletedFromS3Count { get; set; }

		[DataMember]
		[ApiMember(Name = "DeletedFromS3Duration", Description = ("Duration of S3 delete operation in ms."), IsRequired = (true), DataType = ("long"))]
		public long DeletedFromS3Duration { get; set; }

		[DataMember]
		[ApiMember(Name = "DeletedFromDbCount", Description = ("Number of documents that were delete from local database."), IsRequired = (true), DataType = ("long"))]
		public long DeletedFromDbCount { get; set; }

		[DataMember]
		[ApiMember(Name = "DeletedFromDbDuration", Description = ("Duration of delete operation."), IsRequired = (true), DataType = ("long"))]
		public long DeletedFromDbDuration { get; set; }

		[DataMember]
		[ApiMember(Name = "DownloadDuration", Description = ("Duration of downloads in ms."), IsRequired = (true), DataType = ("long"))]
		public long DownloadDuration { get; set; }

		[DataMember]
		[ApiMember(Name = "ConversionDuration", Description = ("Duration of conversions in ms"), IsRequired = (true), DataType = ("long"))]
		public long ConversionDuration { get; set; }

		/// <summary>
		/// Upload numbers are stored as long, like the delete counters above.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "UploadS3Count", Description = ("Number of documents that were delete uploaded to s3 bucket."), IsRequired = (true), DataType = ("int"))]
		public long UploadS3Count { get; set; }

		[DataMember]
		[ApiMember(Name = "UploadS3Duration", Description = ("Duration of upload operation."), IsRequired = (true), DataType = ("int"))]
		public long UploadS3Duration { get; set; }

		/// <summary>
		/// Each entry pairs the global id of an uploaded file with the URL it can be reached at.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Files", Description = ("List of new files"), IsRequired = (true), DataType = ("List<FileUploadDetails>"))]
		public List<FileUploadDetails> Files { get; set; }
	}
	
	/// <summary>
	/// A single uploaded file in ImageImportApiResponse.Files.
	/// </summary>
	[DataContract]
	public class FileUploadDetails
	{
		[DataMember]
		[ApiMember(Name = "Id", Description = ("Global id of file"), IsRequired = (true), DataType = ("GlobalId"))]
		public GlobalId Id { get; set; }

		[DataMember]
		[ApiMember(Name = "Url", Description = ("Url"), IsRequired = (true), DataType = ("string"))]
		public string Url { get; set; }
	}
	
	/// <summary>
	/// Base class for import and API results. Derived responses inherit Success and Message in
	/// addition to ResponseBase.
	/// </summary>
	[DataContract]
	public class ImportApiResponseBase
		: ResponseBase
	{
		/// <summary>
		/// Defaults to false, so a response returned without setting Success reads as a failure.
		/// </summary>
		[DataMember]
		public bool Success { get; set; }

		[DataMember]
		public string Message { get; set; }
	}
	
	/// <summary>
	/// Send push notifications via api
	/// </summary>
	[ApiAttribute(("Send push notifications via api"))]
	public class SendPushNotificationsApiRequest
		: ApiRpcRequestBase<SendPushNotificationsApiResponse>
	{
		/// <summary>
		/// All push messages sent in one call. The response reports the outcome of each message and
		/// the totals.
		/// </summary>
		public List<PushNotificationMessage> PushNotifications { get; set; }
	}
	
	/// <summary>
	/// Combines the inherited Success and Message with per-message results and counts.
	/// </summary>
	public class SendPushNotificationsApiResponse
		: ImportApiResponseBase
	{
		public List<PushNotificationResult> Results { get; set; }

		public int TotalCount { get; set; }

		public int SuccessCount { get; set; }

		public int ErrorCount { get; set; }
	}
	
	/// <summary>
	/// Send notification to participants on waiting list that new seats are
	/// available.
	/// </summary>
	[ApiAttribute(("Send notification to participants on waiting list that new seats are available."))]
	[Route(("/notifications/waitingList/diff"))]
	[DataContract]
	[MqRequest("course", false, 60000, 5)]
	public class WaitingListNotificationsDiff
		: RequestBase<WaitingListNotificationsDiffResponse>
	{
		/// <summary>
		/// Marked IgnoreDataMember, so the variables are not part of the data contract and are not
		/// carried when the request is serialized, for example onto a message queue.
		/// </summary>
		[IgnoreDataMember]
		public Dictionary<string, object> Variables { get; set; }
	}
	
	[DataContract]
	public class WaitingListNotificationsDiffResponse
		: ResponseBase
	{
		/// <summary>
		/// The four counters are independent ints that default to 0. Their descriptions come from
		/// the ApiMember metadata.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "CandidateCount", Description = ("Number of sent emails"), IsRequired = (true), DataType = ("int"))]
		public int CandidateCount { get; set; }

		[DataMember]
		[ApiMember(Name = "MailCount", Description = ("Number of send notification"), IsRequired = (true), DataType = ("int"))]
		public int MailCount { get; set; }

		[DataMember]
		[ApiMember(Name = "NotBookableCount", Description = ("Number of records with no bookable course"), IsRequired = (true), DataType = ("int"))]
		public int NotBookableCount { get; set; }

		[DataMember]
		[ApiMember(Name = "EmptyDatacontextCount", Description = ("Number of records with empty data context"), IsRequired = (true), DataType = ("int"))]
		public int EmptyDatacontextCount { get; set; }

		/// <summary>
		/// Execution statistics of the queries that selected the candidates.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Stats", Description = ("Query execution stats"), IsRequired = (true), DataType = ("QueryExecutionStats"))]
		public QueryExecutionStats Stats { get; set; }
	}
	
	/// <summary>
	/// Get questionnaire
	/// </summary>
	[ApiAttribute(("Get questionnaire"))]
	[DataContract]
	[MqRequest("feedback", true, 0, 1)]
	public class GetFeedbackQuestionnaire
		: RequestBase<GetFeedbackQuestionnaireResponse>
	{
		/// <summary>
		/// Id is nullable and can be left unset, while ExternalId is a string. The lookup can
		/// therefore be addressed by either identifier.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Id", Description = ("Id"), IsRequired = (true), DataType = ("GlobalId"))]
		public GlobalId? Id { get; set; }

		[DataMember]
		[ApiMember(Name = "ExternalId", Description = ("ExternalId"), IsRequired = (true), DataType = ("String"))]
		public string ExternalId { get; set; }
	}
	
	[DataContract]
	public class GetFeedbackQuestionnaireResponse
		: ResponseBase
	{
		[DataMember]
		[ApiMember(Name = "Questionnaire", Description = ("Questionnaire"), IsRequired = (true), DataType = ("FeedbackQuestionnaire"))]
		public FeedbackQuestionnaire Questionnaire { get; set; }
	}
	
	/// <summary>
	/// Save feedback questionnaire
	/// </summary>
	[ApiAttribute(("Save feedback questionnaire"))]
	[DataContract]
	[MqRequest("feedback", true, 0, 1)]
	public class SetFeedbackQuestionnaire
		: RequestBase<SetFeedbackQuestionnaireResponse>
			, IHasOneWay
	{
		/// <summary>
		/// Several questionnaires can be saved in one request. They share the single DbChangeAction
		/// below.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Questionnaires", Description = ("List of questionnaire records"), IsRequired = (true), DataType = ("List<FeedbackQuestionnaire>"))]
		public List<FeedbackQuestionnaire> Questionnaires { get; set; }

		/// <summary>
		/// A single change action that applies to every questionnaire in the list.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "DbChangeAction", Description = ("Db change action"), IsRequired = (true), DataType = ("DbChangeAction"))]
		public DbChangeAction DbChangeAction { get; set; }

		/// <summary>
		/// Implements IHasOneWay. The default false means the caller expects a response.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "OneWay", Description = ("Oneway"), IsRequired = (false), DataType = ("bool"))]
		public bool OneWay { get; set; }
	}
	
	[DataContract]
	public class SetFeedbackQuestionnaireResponse
		: ResponseBase
	{
		/// <summary>
		/// Maps the ExternalId of each saved questionnaire to its GlobalId.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Results", Description = ("List of ids"), IsRequired = (true), DataType = ("List<FeedbackQuestionnaireIdPair>"))]
		public List<FeedbackQuestionnaireIdPair> Results { get; set; }
	}
	
	/// <summary>
	/// Unlike the surrounding contracts, this class carries no DataContract or DataMember
	/// attributes.
	/// </summary>
	public class FeedbackQuestionnaireIdPair
	{
		public string ExternalId { get; set; }

		public GlobalId Id { get; set; }
	}
	
	/// <summary>
	/// Save feedback response
	/// </summary>
	[ApiAttribute(("Save feedback response"))]
	[DataContract]
	[MqRequest("feedback", true, 0, 1)]
	public class SetFeedbackResult
		: RequestBase<SetFeedbackResultResponse>
			, IHasOneWay
	{
		/// <summary>
		/// The feedback answers to store. The property type is FeedbackResponse, as declared.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Results", Description = ("List of feedback responses"), IsRequired = (true), DataType = ("List<FeedbackResult>"))]
		public List<FeedbackResponse> Results { get; set; }

		[DataMember]
		[ApiMember(Name = "OneWay", Description = ("Oneway"), IsRequired = (false), DataType = ("bool"))]
		public bool OneWay { get; set; }
	}
	
	/// <summary>
	/// Has no fields beyond ResponseBase, so the outcome is carried only by the base response.
	/// </summary>
	[DataContract]
	public class SetFeedbackResultResponse
		: ResponseBase
	{
	}
	
	/// <summary>
	/// Get list of course dates for info screen
	/// </summary>
	[ApiAttribute(("Get list of course dates for info screen"))]
	[DataContract]
	[MqRequest("course", false, 60000, 5)]
	public class GetCourseVenues
		: RequestBase<GetCourseVenuesResponse>
	{
		/// <summary>
		/// From and To are nullable, so either bound can be omitted.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "From", Description = ("Lower limit for dates"), IsRequired = (true), DataType = ("DateTime?"))]
		public DateTime? From { get; set; }

		[DataMember]
		[ApiMember(Name = "To", Description = ("Upper limit for dates"), IsRequired = (true), DataType = ("DateTime?"))]
		public DateTime? To { get; set; }

		/// <summary>
		/// Tags that narrow the venue results.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Tags", Description = ("List of tags to limit results"), IsRequired = (true), DataType = ("List<string>"))]
		public List<string> Tags { get; set; }
	}
	
	[DataContract]
	public class GetCourseVenuesResponse
		: ResponseBase
	{
		/// <summary>
		/// Each container pairs loosely typed venue data with a count.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Venues", Description = ("Venue infos"), IsRequired = (true), DataType = ("List<CourseVenueContainer>"))]
		public List<CourseVenueContainer> Venues { get; set; }
	}
	
	[DataContract]
	public class CourseVenueContainer
	{
		/// <summary>
		/// The venue is a string-keyed dictionary rather than a typed class, so its keys depend on
		/// the producing service.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Venue", Description = ("Venue info"), IsRequired = (true), DataType = ("IDictionary<string, object>"))]
		public IDictionary<string, object> Venue { get; set; }

		[DataMember]
		[ApiMember(Name = "Count", Description = ("Venue count"), IsRequired = (true), DataType = ("int"))]
		public int Count { get; set; }
	}
	
	/// <summary>
	/// Get list of course dates for info screen
	/// </summary>
	[ApiAttribute(("Get list of course dates for info screen"))]
	[DataContract]
	[MqRequest("course", false, 60000, 5)]
	public class GetCourseDateDetails
		: RequestBase<GetCourseDateDetailsResponse>
	{
		/// <summary>
		/// Restricts the course dates to these venues.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "VenueIds", Description = ("List of venue ids"), IsRequired = (true), DataType = ("List<GlobalId>"))]
		public List<GlobalId> VenueIds { get; set; }

		[DataMember]
		[ApiMember(Name = "From", Description = ("Lower limit for dates"), IsRequired = (true), DataType = ("DateTime?"))]
		public DateTime? From { get; set; }

		[DataMember]
		[ApiMember(Name = "To", Description = ("Upper limit for dates"), IsRequired = (true), DataType = ("DateTime?"))]
		public DateTime? To { get; set; }

		/// <summary>
		/// A nullable limit, so leaving it unset applies no limit from this field.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Size", Description = ("Limits the amount of the results"), IsRequired = (true), DataType = ("int?"))]
		public int? Size { get; set; }

		[DataMember]
		[ApiMember(Name = "Tags", Description = ("List of tags to limit results"), IsRequired = (true), DataType = ("List<string>"))]
		public List<string> Tags { get; set; }

		/// <summary>
		/// A bool defaults to false, so venue details are not requested unless a caller sets this.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "IncludeVenueDetails", Description = ("Load venuedetails if true"), IsRequired = (true), DataType = ("bool"))]
		public bool IncludeVenueDetails { get; set; }
	}
	
	[DataContract]
	public class GetCourseDateDetailsResponse
		: ResponseBase
	{
		/// <summary>
		/// Venue data as a list of dictionaries, with the same loose typing as the dates.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Venue", Description = ("Venue infos"), IsRequired = (true), DataType = ("IDictionary<string, object>"))]
		public List<IDictionary<string, object>> Venues { get; set; }

		/// <summary>
		/// Each date is a string-keyed dictionary of its fields.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Dates", Description = ("List of course date infos"), IsRequired = (true), DataType = ("List<IDictionary<string, object>>"))]
		public List<IDictionary<string, object>> Dates { get; set; }
	}
	
	/// <summary>
	/// Request details for UserAccount record
	/// </summary>
	[ApiAttribute(("Request details for UserAccount record"))]
	[Route(("/useraccounts"))]
	[Route(("/useraccounts/{UserAccountId}"))]
	[DataContract]
	[MqRequest("lecturer", false, 15000, 5)]
	public class GetCourseDateData
		: AuthenticatedRequest<GetCourseDateDataResponse>
	{
		/// <summary>
		/// The course whose date data is read.
		/// </summary>
		[DataMember]
		public GlobalId CourseId { get; set; }
	}
	
	[DataContract]
	public class GetCourseDateDataResponse
		: ResponseBase
	{
		/// <summary>
		/// The outer key is an int, the same type as SaveCourseDateData.DateId. Each value is a
		/// dictionary of that date's fields.
		/// </summary>
		[DataMember]
		public IDictionary<int, IDictionary<string, object>> DateData { get; set; }
	}
	
	/// <summary>
	/// Request details for UserAccount record
	/// </summary>
	[ApiAttribute(("Request details for UserAccount record"))]
	[Route(("/useraccounts"))]
	[Route(("/useraccounts/{UserAccountId}"))]
	[DataContract]
	[MqRequest("lecturer", false, 15000, 5)]
	public class SaveCourseDateData
		: AuthenticatedRequest<SaveCourseDateDataResponse>
	{
		/// <summary>
		/// DateId and CourseId together identify the date whose data is written.
		/// </summary>
		[DataMember]
		public int DateId { get; set; }

		[DataMember]
		public GlobalId CourseId { get; set; }

		/// <summary>
		/// Field values to save, keyed by field name.
		/// </summary>
		[DataMember]
		public IDictionary<string, object> DateData { get; set; }
	}
	
	[DataContract]
	public class SaveCourseDateDataResponse
		: ResponseBase
	{
		/// <summary>
		/// The date data as returned after the save.
		/// </summary>
		[DataMember]
		public IDictionary<string, object> DateData { get; set; }
	}
	
	/// <summary>
	/// Request details for UserAccount record
	/// </summary>
	[ApiAttribute(("Request details for UserAccount record"))]
	[Route(("/useraccounts"))]
	[Route(("/useraccounts/{UserAccountId}"))]
	[DataContract]
	[MqRequest("lecturer", false, 15000, 5)]
	public class GetCourseAttendances
		: AuthenticatedRequest<GetCourseAttendancesResponse>
	{
		/// <summary>
		/// The course whose attendances are requested.
		/// </summary>
		[DataMember]
		public GlobalId CourseId { get; set; }
	}
	
	[DataContract]
	public class GetCourseAttendancesResponse
		: ResponseBase
	{
		[DataMember]
		public GlobalId CourseId { get; set; }

		/// <summary>
		/// Attendances keyed by an int. SaveCourseAttendance sends one CourseDateAttendances value
		/// back.
		/// </summary>
		[DataMember]
		public Dictionary<int, CourseDateAttendances> Attendances { get; set; }

		[DataMember]
		public List<CourseDate> CourseDates { get; set; }

		/// <summary>
		/// CourseDates and Attendees supply the dates and people that the Attendances entries refer
		/// to.
		/// </summary>
		[DataMember]
		public List<CourseAttendee> Attendees { get; set; }

		/// <summary>
		/// PresentReasons and AbsentReasons are the reason lists for the two attendance states.
		/// </summary>
		[DataMember]
		public List<AttendanceReason> PresentReasons { get; set; }

		[DataMember]
		public List<AttendanceReason> AbsentReasons { get; set; }
	}
	
	/// <summary>
	/// Request details for UserAccount record
	/// </summary>
	[ApiAttribute(("Request details for UserAccount record"))]
	[Route(("/useraccounts"))]
	[Route(("/useraccounts/{UserAccountId}"))]
	[DataContract]
	[MqRequest("lecturer", false, 15000, 5)]
	public class SaveCourseAttendance
		: AuthenticatedRequest<SaveCourseAttendanceResponse>
	{
		/// <summary>
		/// Holds the attendance data for one course date, the same type as the values in
		/// GetCourseAttendancesResponse.Attendances.
		/// </summary>
		[DataMember]
		public CourseDateAttendances CourseDateAttendances { get; set; }
	}
	
	[DataContract]
	public class SaveCourseAttendanceResponse
		: ResponseBase
	{
	}
	
	/// <summary>
	/// Request details for UserAccount record
	/// </summary>
	[ApiAttribute(("Request details for UserAccount record"))]
	[Route(("/useraccounts"))]
	[Route(("/useraccounts/{UserAccountId}"))]
	[DataContract]
	[MqRequest("lecturer", false, 15000, 5)]
	public class GetLecturerAccount
		: AuthenticatedRequest<GetLecturerAccountResponse>
			, IHasLecturerAccountId
	{
		/// <summary>
		/// Implements IHasLecturerAccountId and names the lecturer account to load.
		/// </summary>
		[DataMember]
		public GlobalId LecturerAccountId { get; set; }
	}
	
	[DataContract]
	public class GetLecturerAccountResponse
		: ResponseBase
	{
		[DataMember]
		public LecturerAccount LecturerAccount { get; set; }
	}
	
	/// <summary>
	/// Save image for lecturer (legacy, use general SaveImageCall instead)
	/// </summary>
	[ApiAttribute(("Save image for lecturer (legacy, use general SaveImageCall instead)"))]
	[DataContract]
	[MqRequest("lecturer", false, 15000, 5)]
	public class SaveLecturerImage
		: AuthenticatedRequest<SaveImageResponse>
			, IHasLecturerAccountId
			, IHasContextId
	{
		/// <summary>
		/// Identifies the lecturer. Sid below is derived from it.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "LecturerAccountId", Description = ("Global id of lecturer"), IsRequired = (true), DataType = ("GlobalId"))]
		public GlobalId LecturerAccountId { get; set; }

		[DataMember]
		[ApiMember(Name = "ImageContainer", Description = ("Image data"), IsRequired = (true), DataType = ("ImageContainer"))]
		public ImageContainer ImageContainer { get; set; }

		/// <summary>
		/// Sid is read-only and computed on each read from LecturerAccountId.LocalId. It is not
		/// serialized, so it always follows the current LecturerAccountId.
		/// </summary>
		[IgnoreDataMember]
		public string Sid
		{
			get { return LecturerAccountId.LocalId; }
		}
	}
}
