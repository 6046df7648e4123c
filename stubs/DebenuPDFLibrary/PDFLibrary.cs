// Stand-in for the Debenu Quick PDF Library .NET wrapper classes of versions 11.14 and 13.11
// (DebenuPDFLibraryDLL1114.PDFLibrary, DebenuPDFLibraryDLL1311.PDFLibrary). Both versions offer the
// same members to this project; they share PDFLibraryBase.

namespace DebenuPDFLibraryDLL1114
{
    public class PDFLibrary : DebenuPDFLibrary.PDFLibraryBase
    {
    }
}

namespace DebenuPDFLibraryDLL1311
{
    public class PDFLibrary : DebenuPDFLibrary.PDFLibraryBase
    {
    }
}
