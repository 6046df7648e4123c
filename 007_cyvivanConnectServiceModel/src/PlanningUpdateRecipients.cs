/*
 * Who receives planning updates: None, Hpm, NotificationRecipients or All, numbered 0 to 3.
 */
namespace cyvivan.Connect.ServiceModel;

public enum PlanningUpdateRecipients
{
    None,
    Hpm,
    NotificationRecipients,
    All
}
