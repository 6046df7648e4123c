/*
 * Plain enum with two members; User is value 0 and the default.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum ConfirmationMailRecipient { User, Debtor }
}
