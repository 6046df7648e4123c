// Stand-in for ServiceStack: the service base class, the filter attributes, the ambient request
// context, and the error that a failed request carries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ServiceStack.Caching;
using ServiceStack.Model;
using ServiceStack.Web;

namespace ServiceStack
{
    /// <summary>
    /// Base of the project's services: one instance per request, public settable properties set
    /// from the container, disposed after the call. Any(Dto) answers every verb, Post(Dto) POST.
    /// </summary>
    public class Service : IDisposable
    {
        public IRequest Request { get; set; }

        public virtual ICacheClient Cache => TryResolve<ICacheClient>();

        /// <summary>A registered type or another service; a service gets this request.</summary>
        public virtual T TryResolve<T>()
        {
            var instance = HostContext.TryResolve<T>();
            if (instance is Service service && service.Request == null)
                service.Request = Request;
            return instance;
        }

        public virtual void Dispose() { }
    }

    /// <summary>
    /// Runs before the service method it sits on (class or method), in Priority order. It may end
    /// the request: set res.StatusCode (and StatusDescription or res.Dto) and call res.EndRequest(),
    /// or throw.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public abstract class RequestFilterAttribute : Attribute
    {
        public int Priority { get; set; }
        public abstract void Execute(IRequest req, IResponse res, object requestDto);
    }

    /// <summary>Runs after the service method it sits on, with its response or error response.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public abstract class ResponseFilterAttribute : Attribute
    {
        public int Priority { get; set; }
        public abstract void Execute(IRequest req, IResponse res, object responseDto);
    }

    /// <summary>Sets the content type of the answer.</summary>
    public class AddHeaderAttribute : RequestFilterAttribute
    {
        public string ContentType { get; set; }

        public override void Execute(IRequest req, IResponse res, object requestDto)
        {
            if (ContentType != null)
                res.ContentType = ContentType;
        }
    }

    /// <summary>A failed request: its HTTP status and, once known, the error response DTO.</summary>
    public class HttpError : Exception, IHasStatusCode, IResponseStatusConvertible
    {
        public HttpError(int statusCode, string errorCode, string message, Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            ErrorCode = errorCode;
        }

        public int StatusCode { get; }
        public string ErrorCode { get; }
        public object Response { get; set; }

        public ResponseStatus ToResponseStatus()
            => Response.GetResponseStatus() ?? new ResponseStatus(ErrorCode, Message);
    }

    /// <summary>Values shared by the code that handles one request or message (per async flow).</summary>
    public class RequestContext
    {
        public static readonly RequestContext Instance = new RequestContext();

        private static readonly AsyncLocal<IDictionary> s_items = new AsyncLocal<IDictionary>();

        public virtual IDictionary Items
        {
            get => s_items.Value ?? (s_items.Value = new Dictionary<object, object>());
            set => s_items.Value = value;
        }

        public virtual void EndRequest() => s_items.Value = null;
    }
}
