// Stand-in for ServiceStack (ServiceStack.Host): the request and response of one call, over HTTP,
// from a message or in process; the answer is kept here until the host writes it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using ServiceStack.Web;

namespace ServiceStack.Host
{
    public class BasicRequest : IRequest
    {
        /// <summary>A call without HTTP (a message or an in-process call): POST to /json/reply/{Dto}.</summary>
        public BasicRequest(object requestDto, object originalRequest = null)
        {
            Dto = requestDto;
            OperationName = requestDto?.GetType().Name;
            Verb = "POST";
            PathInfo = "/json/reply/" + OperationName;
            OriginalRequest = originalRequest;
        }

        public BasicRequest(System.Net.HttpListenerRequest request, string pathInfo)
        {
            Verb = request.HttpMethod;
            PathInfo = pathInfo;
            AbsoluteUri = request.Url.AbsoluteUri;
            Headers = request.Headers;
            QueryString = request.QueryString;
            OriginalRequest = request;
        }

        public string OperationName { get; set; }
        public string Verb { get; }
        public string PathInfo { get; }
        public string AbsoluteUri { get; }
        public NameValueCollection Headers { get; } = new NameValueCollection();
        public NameValueCollection QueryString { get; } = new NameValueCollection();
        public Dictionary<string, object> Items { get; } = new Dictionary<string, object>();
        public object Dto { get; set; }
        public IResponse Response { get; } = new BasicResponse();
        public object OriginalRequest { get; }
    }

    public class BasicResponse : IResponse
    {
        public int StatusCode { get; set; } = 200;
        public string StatusDescription { get; set; }
        public string ContentType { get; set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public object Dto { get; set; }
        public bool IsClosed { get; private set; }

        public void AddHeader(string name, string value) => Headers[name] = value;

        public void EndRequest() => IsClosed = true;
    }
}
