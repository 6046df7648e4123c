/*
 * Gives a message a settable name of the queue its reply should go to.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IHasReplyToQueue
{
    string ReplyToQueue { get; set; }
}
