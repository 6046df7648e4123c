/*
 * Holds one fixed text constant for alternate fee group handling.
 */
namespace cyvivan.Connect.ServiceModel
{
    public static class AlternateFeeGroupConstants
    {
        public const string PLACEHOLDER_NO_FEES = "keine Gebühren";
    }
}
