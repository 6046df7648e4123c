// Stand-in for ServiceStack (ServiceStack.Interfaces): the HTTP request and response abstractions.
namespace ServiceStack.Web
{
    public interface IRequest
    {
    }

    public interface IResponse
    {
    }
}
