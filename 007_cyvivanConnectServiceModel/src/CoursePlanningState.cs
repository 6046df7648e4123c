/*
 * Plain enum of four states; None is value 0 and the default.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum CoursePlanningState { None, Enabled, ResponseRecieved, Finished }
}
