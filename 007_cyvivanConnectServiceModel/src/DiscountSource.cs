/*
 * Plain enum of six sources; PersonDefault is value 0, not None.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum DiscountSource { PersonDefault, CoursePromotion, None, PersonCourseSpecific, Registration, Gratis }
}
