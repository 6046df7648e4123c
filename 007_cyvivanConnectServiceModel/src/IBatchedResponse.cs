/*
 * Lets one response carry an array of other responses, settable as a whole.
 */
namespace cyvivan.Connect.ServiceModel
{
    public interface IBatchedResponse
    {
        ResponseBase[] Responses { get; set; }
    }
}
