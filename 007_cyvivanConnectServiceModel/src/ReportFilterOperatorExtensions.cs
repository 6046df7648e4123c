/*
 * Classifies a ReportFilterOperator as negated or not through a switch over its five excluding
 * members.
 */
namespace cyvivan.Connect.ServiceModel
{
    public static class ReportFilterOperatorExtensions
    {
        /// <summary>True for the operators that exclude values: notEqual, doesNot..., notIn.</summary>
        public static bool IsNegated(this ReportFilterOperator op)
        {
            switch (op)
            {
                case ReportFilterOperator.notEqual:
                case ReportFilterOperator.doesNotStartWith:
                case ReportFilterOperator.doesNotCotain:
                case ReportFilterOperator.doesNotEndWith:
                case ReportFilterOperator.notIn:
                    return true;
                // Every other member, and any integer value the enum does not name, counts as not
                // negated.
                default:
                    return false;
            }
        }
    }
}
