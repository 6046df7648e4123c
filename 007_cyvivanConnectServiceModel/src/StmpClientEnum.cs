/*
 * Selects the mail client: Default (0) or MailKit (1).
 */
namespace cyvivan.Connect.ServiceModel;

public enum StmpClientEnum
{
    Default,
    MailKit
}
