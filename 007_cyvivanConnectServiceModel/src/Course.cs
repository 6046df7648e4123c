/*
 * Data-contract types for course-related records: fees, alternate fee groups, categories, target
 * groups, tags, search items, alternatives, documents, export statistics and PDF manipulation
 * steps. Each class marks the members that go over the wire with [DataMember]; members marked
 * [IgnoreDataMember] are left out of data-contract serialization and stay only on the in-process
 * object. Most course-linked types implement ICourseReference with a serialized Id and an ignored
 * CourseId. AlternateFeeGroup carries a list of AlternateCourseFee, which extends CourseFee.
 * CourseExportStats adds one computed total, and CourseFee adds a readable ToString.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Inherits every member of CourseFee and adds two payment schedule fields. Both are ignored
    /// for serialization, so an alternate fee looks the same as a plain course fee on the wire.
    /// </summary>
    [DataContract]
    public class AlternateCourseFee : CourseFee
    {
        [IgnoreDataMember]
        public string PaymentScheduleId { get; set; }

        [IgnoreDataMember]
        public string PaymentScheduleName { get; set; }
    }

    [DataContract]
    public class CourseCategory : ICourseReference
    {
        [DataMember]
        public string Id { get; set; }
        /// <summary>
        /// CourseId is excluded from the contract. Callers receiving these objects get only Id and
        /// the other data members, and must set CourseId themselves if they need it. The same split
        /// repeats in each ICourseReference class below.
        /// </summary>
        [IgnoreDataMember]
        public string CourseId { get; set; }
    }

    [DataContract]
    public class CourseTargetGroups : ICourseReference
    {
        [DataMember]
        public string Id { get; set; }
        [IgnoreDataMember]
        public string CourseId { get; set; }
        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class CourseTags : ICourseReference
    {
        [DataMember]
        public string Id { get; set; }
        [IgnoreDataMember]
        public string CourseId { get; set; }
        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class CourseSearchItem : ICourseReference
    {
        [DataMember]
        public string Id { get; set; }
        [IgnoreDataMember]
        public string CourseId { get; set; }
        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class CourseAlternatives : ICourseReference
    {
        [DataMember]
        public string Id { get; set; }
        [IgnoreDataMember]
        public string CourseId { get; set; }
        [DataMember]
        public string AlternativeId { get; set; }
    }

    [DataContract]
    public class Document : ICourseReference
    {
        [DataMember]
        public string Id { get; set; }
        [IgnoreDataMember]
        public string CourseId { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string Url { get; set; }
    }

    /// <summary>
    /// Extends BasicFee, where RegularFee used by ToString comes from. It adds the description,
    /// discount and tax fields to the contract.
    /// </summary>
    [DataContract]
    public class CourseFee : BasicFee, ICourseReference
    {
        [DataMember]
        public string Id { get; set; }
        [IgnoreDataMember]
        public string CourseId { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string ExtraNote { get; set; }

        [DataMember]
        public bool DiscountApplicable { get; set; }

        [DataMember]
        public List<string> DiscountIdsAlwaysEnabled { get; set; }

        [DataMember]
        public string TaxRateId { get; set; }

        [DataMember]
        public decimal? TaxPercentage { get; set; }

        [DataMember]
        public string TaxName { get; set; }

        /// <summary>
        /// Kind, Maturity, InTransit, the three cost fields and FeeTemplateId are all
        /// [IgnoreDataMember]. They travel only inside the process, never in serialized output.
        /// </summary>
        [IgnoreDataMember]
        public string Kind { get; set; }

        [IgnoreDataMember]
        public System.DateTime? Maturity { get; set; }

        [IgnoreDataMember]
        public bool InTransit { get; set; }

        [IgnoreDataMember]
        public string CostAccount { get; set; }

        [IgnoreDataMember]
        public string CostCenter { get; set; }

        [IgnoreDataMember]
        public string CostObject { get; set; }

        [IgnoreDataMember]
        public string FeeTemplateId { get; set; }

        /// <summary>
        /// The currency text is fixed. For a Description of "Base fee" and a RegularFee of 120 the
        /// result is "Base fee - 120 EUR"; a null Description leaves just " - 120 EUR".
        /// </summary>
        public override string ToString()
        {
            return $"{Description} - {RegularFee} EUR";
        }
    }

    [DataContract]
    public class CourseExportStats
    {

        [DataMember]
        public System.DateTime? Date { get; set; }
        [DataMember]
        public int CategoryCount { get; set; }
        [DataMember]
        public int CourseDetailsCount { get; set; }
        [DataMember]
        [ApiMember(Name = nameof(ExecutionStats), IsRequired = false, Description = "Duration of main export operations", DataType = "List<QueryExecutionStats>")]
        public QueryExecutionStats ExecutionStats { get; set; }
        [DataMember]
        public int LecturerCount { get; set; }
        [DataMember]
        public int VenueCount { get; set; }
        [DataMember]
        public int CourseStatusCount { get; set; }
        [DataMember]
        public int OrganizationsCount { get; set; }

        /// <summary>
        /// Sums the six counters only; Date and ExecutionStats are not counted. For example, 2
        /// categories + 10 course details + 3 lecturers + 1 venue + 0 statuses + 4 organizations
        /// gives 20.
        /// </summary>
        public int GetTotalCount()
        {
            return this.CategoryCount + this.CourseDetailsCount + this.LecturerCount 
                + this.VenueCount + this.CourseStatusCount + this.OrganizationsCount;
        }
    }

    [DataContract]
    public class AlternateFeeGroup : ICourseReference
    {
        [DataMember]
        public string Id { get; set; }
        [IgnoreDataMember]
        public string CourseId { get; set; }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public decimal? RegularFee { get; set; }

        [DataMember]
        [ApiMember(Name = nameof(Condition), IsRequired = false, Description = "When does alternate fee apply?", DataType = nameof(FeeCondition))]
        public FeeCondition Condition { get; set; }

        /// <summary>
        /// Entries are AlternateCourseFee, so their payment schedule fields are dropped when the
        /// group is serialized.
        /// </summary>
        [DataMember]
        public List<AlternateCourseFee> Fees { get; set; }
    }
    
    [DataContract]
    public class PdfManipulation
    {
        /// <summary>
        /// The explicit Order values fix the serialized member sequence as Order, Type, Path,
        /// Pages, Degree, independent of declaration order.
        /// </summary>
        [DataMember(Order = 0)]
        public int Order { get; set; }

        [DataMember(Order = 1)]
        public PdfManipulationType Type { get; set; }

        [DataMember(Order = 2)]
        public string Path { get; set; }

        [DataMember(Order = 3)]
        public string Pages { get; set; }

        [DataMember(Order = 4)]
        public int Degree { get; set; }
    }
}
