/*
 * Attaches a concrete string-keyed Dictionary of report values, settable as a whole.
 */
using System.Collections.Generic;
namespace cyvivan.Connect.ServiceModel
{
    public interface IHasDynamicReportData
    {
        Dictionary<string, object> DynamicReportData { get; set; }
    }
}
