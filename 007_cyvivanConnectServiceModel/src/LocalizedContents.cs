/*
 * Holds the text content of a course in one language, keyed by CourseId and LangId. Without
 * DataContract attributes, all public properties are serialized.
 */
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    public class LocalizedContents : ICourseReference, IHasCourseTitle
    {

        public string CourseId { get; set; }

        /// <summary>
        /// Language key paired with CourseId; one instance holds the texts of one language.
        /// </summary>
        public string LangId {get; set;}

        public string Title { get; set; }

        public string SubTitle { get; set; }

        public string SubTitle2 { get; set; }

        public string Content { get; set; }

        public string Material { get; set; }

        public string Requirements { get; set; }

        public string ExtraNote { get; set; }

        public string CustomLecturerText { get; set; }

        public string CustomDatesText { get; set; }

        public string CourseBeginnMissing { get; set; }

        public string SupplementaryDatesText { get; set; }

        public string CustomFeeText { get; set; }

        public string SupplementaryFeeText { get; set; }

        public string BookingNote { get; set; }

        public string TargetGroupNote { get; set; }

        public string Kind { get; set; }

        public string PaymentAtLocation { get; set; }

        /// <summary>
        /// Nullable, so null (not supplied) stays distinct from an explicit false.
        /// </summary>
        public bool? RemoveUnlocalizedContents { get; set; }

    }

}
