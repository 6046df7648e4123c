using System.Collections.Generic;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Base class for report.
    /// </summary>
    public abstract class ReportBase<T> where T : ReportFilter
    {
        /// <summary>
        /// Id of the report.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Name of the report.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Free text shown with the report.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// May be null; callers such as ToReport pass null through instead of substituting an empty
        /// list.
        /// </summary>
        public List<T> Filters { get; set; }
        /// <summary>
        /// User defined tags.
        /// </summary>
        public List<string> Tags { get; set; }

        /// <summary>
        /// Example: Id "12" and Name "Kurse" give "[Report] 12-Kurse".
        /// </summary>
        public override string ToString()
        {
            return "[Report] " + Id+"-"+Name;
        }
    }


    /// <summary>
    /// User report
    /// </summary>
    public class Report : ReportBase<ReportFilter>
    {
    }

    /// <summary>
    /// User report filter
    /// </summary>
    public class ReportFilter
    {
        /// <summary>
        /// Unique id
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Name of filter
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Copied by ToReportFilter and Clone, so it travels to the public filter.
        /// </summary>
        public bool Show { get; set; }
        /// <summary>
        /// Db value data type (including bit = bool)
        /// Must be one of int, string, bit, datetime.
        /// </summary>
        public ReportFilterDataType DataType { get; set; }
        /// <summary>
        /// Restrictions fior result set.
        /// </summary>
        public ReportFilterOperator DefaultOperator { get; set; }
        /// <summary>
        /// Operator chosen for this run, kept separate from DefaultOperator so the default stays
        /// available.
        /// </summary>
        public ReportFilterOperator Operator { get; set; }
        /// <summary>
        /// Options, see solution field. (MaxDateOfBirth or MinEntryDate)
        /// </summary>
        public string DefaultValue { get; set; }
        /// <summary>
        /// Value for this run, kept separate from DefaultValue; ToString prints this one.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Example: Name "Ort", Operator Equals and Value "Berlin" give "Ort-Equals-Berlin".
        /// </summary>
        public override string ToString()
        {
            return $"{Name}-{Operator}-{Value}";
        }
    }
    /// <summary>
    /// Filter with the SQL-side members that must not reach the public Report.
    /// </summary>
    public class InternalReportFilter : ReportFilter
    {
        /// <summary>
        /// Specifies wether replacement should be variable (replace entire report filter id) or via where string.
        /// </summary>
        public bool Variable { get; set; }
        /// <summary>
        /// Specifies where condition for sql query.
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Variable and FieldName are left out, so the SQL column never reaches the public filter.
        /// </summary>
        public ReportFilter ToReportFilter()
        {
            return new ReportFilter
            {
                Id = this.Id, Name = this.Name, Value = this.Value, DefaultOperator = this.DefaultOperator, DefaultValue = this.DefaultValue, Operator = this.Operator,
                Show = this.Show, DataType = this.DataType
            };
        }
        /// <summary>
        /// Copies every member listed here, Variable included.
        /// </summary>
        public InternalReportFilter Clone()
        {
            return new InternalReportFilter
            {
                Id = this.Id, Name = this.Name, FieldName = this.FieldName, DataType = this.DataType, Variable = this.Variable,
                DefaultOperator = this.DefaultOperator, DefaultValue = this.DefaultValue, Operator = this.Operator,
                Show = this.Show, Value = this.Value
            };
        }
        /// <summary>
        /// Prints FieldName instead of Name, so log lines show the SQL column.
        /// </summary>
        public override string ToString()
        {
            return $"{FieldName}-{Operator}-{Value}";
        }
    }
}
