namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// IPDFLibrary of the Debenu Quick PDF Library 11.14 (QuickPdfVersion.V11); the library's
    /// wrapper class already holds every member of the interface.
    /// </summary>
    public class QuickPdfLibrary1114 : DebenuPDFLibraryDLL1114.PDFLibrary, IPDFLibrary
    {
    }

    /// <summary>
    /// IPDFLibrary of the Debenu Quick PDF Library 13.11 (QuickPdfVersion.V13).
    /// </summary>
    public class QuickPdfLibrary1311 : DebenuPDFLibraryDLL1311.PDFLibrary, IPDFLibrary
    {
    }
}
