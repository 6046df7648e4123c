/*
 * Base request for course exports. Through ExportRequestBase it fixes the response type to
 * CourseExportResponse. It adds two flags for each entity kind (categories, courses, lecturers,
 * venues and organizations): one to export that kind and one to drop it. A last switch adds geo
 * data. Derived requests inherit these serialized flags, and each one is false when a client
 * leaves it out.
 */
using ServiceStack;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
	[DataContract]
	public class CourseExportRequestBase : ExportRequestBase<CourseExportResponse>
	{
		/// <summary>
		/// Each entity kind has its own export flag. The flags are independent booleans, so any mix
		/// of kinds can be requested at once.
		/// </summary>
		[ApiMember(Name = "ExportCategories", DataType = "bool", Description = "", IsRequired = true)]
		[DataMember]
		public bool ExportCategories { get; set; }
		[ApiMember(Name = "ExportCourses", DataType = "bool", Description = "", IsRequired = true)]
		[DataMember]
		public bool ExportCourses { get; set; }
		[ApiMember(Name = "ExportLecturers", DataType = "bool", Description = "", IsRequired = true)]
		[DataMember]
		public bool ExportLecturers { get; set; }
		[ApiMember(Name = "ExportVenues", DataType = "bool", Description = "", IsRequired = true)]
		[DataMember]
		public bool ExportVenues { get; set; }
		[ApiMember(Name = "ExportOrganizations", DataType = "bool", Description = "", IsRequired = true)]
		[DataMember]
		public bool ExportOrganizations { get; set; }
		/// <summary>
		/// The drop flags match the export flags one to one, but each is set on its own and is not
		/// implied by the matching export flag.
		/// </summary>
		[ApiMember(Name = "DropCategories", DataType = "bool", Description = "", IsRequired = true)]
		[DataMember]
		public bool DropCategories { get; set; }
		[ApiMember(Name = "DropCourses", DataType = "bool", Description = "", IsRequired = true)]
		[DataMember]
		public bool DropCourses { get; set; }
		[ApiMember(Name = "DropLecturers", DataType = "bool", Description = "", IsRequired = true)]
		[DataMember]
		public bool DropLecturers { get; set; }
		[ApiMember(Name = "DropVenues", DataType = "bool", Description = "", IsRequired = true)]
		[DataMember]
		public bool DropVenues { get; set; }
		[ApiMember(Name = "DropOrganizations", DataType = "bool", Description = "", IsRequired = true)]
		[DataMember]
		public bool DropOrganizations { get; set; }
		/// <summary>
		/// Like the other flags, it is a plain bool, so a payload that omits it yields false.
		/// </summary>
		[ApiMember(Name = "AddGeoData", DataType = "bool", Description = "", IsRequired = true)]
		[DataMember]
		public bool AddGeoData { get; set; }
	}
}
