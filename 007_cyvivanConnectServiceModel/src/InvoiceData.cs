namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Data container for an invoice document
    /// </summary>
    public class InvoiceData
    {
        /// <summary>
        /// Document path
        /// </summary>
        public string DocPath { get; set; }
        /// <summary>
        /// File name of document
        /// </summary>
        public string DocFileName { get; set; }
    }
}
