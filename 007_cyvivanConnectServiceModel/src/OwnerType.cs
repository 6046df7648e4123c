/*
 * Kinds of owner numbered implicitly 0 to 7; Unknown sits at 4, so default(OwnerType) is Course.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum OwnerType
    {
        Course,
        Lecturer,
        Venue,
        Organization,
        Unknown,
        Attendee,
        Payer,
        Contact
    }
}
