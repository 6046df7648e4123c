/*
 * Operators a report filter can apply, grouped into general, comparison, text and array sets,
 * numbered 0 to 15, with unspecified as zero. Text operators come in positive and negated pairs.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum ReportFilterOperator
    {
        unspecified,

        // general operators
        equals,
        notEqual,

        // compare operators
        greater,
        greaterOrEqual,
        less,
        lessOrEqual,

        // text operators
        startsWith,
        doesNotStartWith,
        contains,
        doesNotCotain,
        endsWith,
        doesNotEndWith,

        // array operators
        isIn,
        notIn,
        nocheck,
    }
}
