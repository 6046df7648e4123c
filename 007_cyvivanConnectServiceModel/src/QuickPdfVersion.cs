/*
 * Two versions, V13 (0) and V11 (1), so V13 is the default value.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum QuickPdfVersion
    {
        V13,
        V11
    }
}
