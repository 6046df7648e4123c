/*
 * Data types a report filter value can have, numbered 0 to 13, with unspecified as zero; names mix
 * lower and Pascal case.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum ReportFilterDataType
    {
        unspecified,
        varchar,
        date,
        numeric,
        boolean,
        category,
        lecturer,
        combobox,
        Decimal,
        Money,
        IntegerList,
        TextList,
        DateList,
        LessonId
    }
}
