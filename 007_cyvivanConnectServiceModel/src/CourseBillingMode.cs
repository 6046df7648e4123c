/*
 * Plain enum of four modes; Partial is value 0, the default.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum CourseBillingMode { Partial, Complete, Budget, LecturerBillingRequired }
}
