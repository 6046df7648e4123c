using System.Collections.Generic;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// What a report is printed from: the data source (a DataSet, a DataTable or any object whose
    /// properties the report reads) and the report variables.
    /// </summary>
    public class ReportData : System.IDisposable
    {
        public object DataSource { get; set; }

        public List<KeyValuePair<string, string>> ReportVariables { get; set; } = new List<KeyValuePair<string, string>>();

        public void Dispose()
        {
            (DataSource as System.IDisposable)?.Dispose();
        }
    }
}
