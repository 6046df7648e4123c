/*
 * Lecturer data built on Person. PersonId and GlobalId are both views of the inherited Id, so
 * writing either one changes the other. The remaining members add job, alias, visibility window,
 * qualifications and tenant details. CourseLecturer ties a lecturer to a course and supplies a
 * name-based hash code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class Lecturer : Person
    {
        public Lecturer() : base()
        {
        }
        /// <summary>
        /// Serialized under the name "lecturerId" for both DataContract and JSON output, while the
        /// value still lives in the inherited Id.
        /// </summary>
        [DataMember(Name = "lecturerId"), JsonProperty(value = "lecturerId")]
        public override GlobalId PersonId { get => Id; set => Id = value; }

        /// <summary>
        /// Same backing Id as PersonId, so both members serialize the same value.
        /// </summary>
        [DataMember, ApiMember(Name = "GlobalId", DataType = "string", IsRequired = true, Description = "Vendor aware global id, e.g. 459-L-123456 (used by API, ignored by webservice).")]
        public GlobalId GlobalId { get => Id; set => Id = value; }
        [DataMember] public string Job { get; set; }
        [DataMember] public string Alias { get; set; }
        [DataMember] public string Vita { get; set; }
        [DataMember] public bool? Main { get; set; }
        [DataMember] public string TaxNumber { get; set; }
        [DataMember] public string VATId { get; set; }

        [ApiMember(Name = "Visible", DataType = "bool", Description = "", IsRequired = false), DataMember]
        public bool Visible { get; set; }

        [ApiMember(Name = "VisibleFrom", DataType = "DateTime?", Description = "", IsRequired = false), DataMember]
        public DateTime? VisibleFrom { get; set; }

        [ApiMember(Name = "VisibleTo", DataType = "DateTime?", Description = "", IsRequired = false), DataMember]
        public DateTime? VisibleTo { get; set; }

        [DataMember,
           ApiMember(Name = "Qualifications", DataType = "List<Qualification>", IsRequired = true, Description = "List of qualifications")
        ]
        public List<Qualification> Qualifications { get; set; }

        [DataMember,
            ApiMember(Name = "CourseSpecificText", DataType = "string", IsRequired = true, Description = "Course specific text.")
        ]

        public string CourseSpecificText { get; set; }

        /// <summary>
        /// Left as supplied here; any computation of the name happens elsewhere.
        /// </summary>
        [DataMember,
            ApiMember(Name = "FullName", DataType = "string", IsRequired = false, Description = "Full name (optional). Will be computed by api (<LAST_NAME>,<FIRST_NAME>, <TITLE>) if value is not provided.")
        ]
        public string FullName { get; set; }

        [ApiMember(Name = "TenantId", Description = "TenantId", DataType = "string", IsRequired = false), DataMember]
        public string TenantId { get; set; }
    }

    [DataContract]
    public class CourseLecturer : Lecturer, ICourseReference
    {
        /// <summary>
        /// Marked IgnoreDataMember, so the course link is kept only in memory and is not
        /// serialized.
        /// </summary>
        [IgnoreDataMember]
        public string CourseId { get; set; }

        /// <summary>
        /// Combines lower-cased first and last name with the 17/23 multiply-add scheme; unchecked
        /// lets the sum wrap on overflow. "Anna Meier" and "ANNA MEIER" hash alike, and a null name
        /// counts as empty.
        /// </summary>
        public int GetCoopHashCode()
        {
            int hash = 17;
            unchecked
            {
                hash = hash * 23 + (FirstName ?? string.Empty).ToLower().GetHashCode();
                hash = hash * 23 + (LastName ?? string.Empty).ToLower().GetHashCode();
            }
            return hash;
        }
    }
}
