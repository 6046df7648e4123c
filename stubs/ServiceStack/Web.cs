// Stand-in for ServiceStack (ServiceStack.Interfaces): the HTTP request and response abstractions.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ServiceStack.Web
{
    public interface IRequest
    {
        /// <summary>The request DTO's type name.</summary>
        string OperationName { get; }
        /// <summary>GET, POST, ...; messages and in-process calls run as POST.</summary>
        string Verb { get; }
        /// <summary>The path below the host's base URL, e.g. /json/reply/Ping.</summary>
        string PathInfo { get; }
        /// <summary>The whole URL; null for messages and in-process calls.</summary>
        string AbsoluteUri { get; }
        NameValueCollection Headers { get; }
        NameValueCollection QueryString { get; }
        /// <summary>Values that filters and services share during one request.</summary>
        Dictionary<string, object> Items { get; }
        object Dto { get; set; }
        IResponse Response { get; }
        /// <summary>The HttpListenerRequest, or the message for messages.</summary>
        object OriginalRequest { get; }
    }

    public interface IResponse
    {
        int StatusCode { get; set; }
        string StatusDescription { get; set; }
        string ContentType { get; set; }
        void AddHeader(string name, string value);
        /// <summary>The body sent back; a filter that ends the request may set it first.</summary>
        object Dto { get; set; }
        /// <summary>Ends the request: no later filter or service runs.</summary>
        void EndRequest();
        bool IsClosed { get; }
    }
}
