// Stand-in for ServiceStack's self-hosting app hosts over System.Net.HttpListener: [Route] paths
// and /json/reply|oneway/{Dto}, JSON in and out through ServiceStack.Text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack.Text;

namespace ServiceStack.Host.HttpListener
{
    public abstract class HttpListenerBase : ServiceStackHost
    {
        private static readonly Regex s_predefinedRoute = new Regex("^/json/(reply|oneway)/([^/]+)/?$", RegexOptions.IgnoreCase);
        private System.Net.HttpListener _listener;
        private string _basePath = "/";

        protected HttpListenerBase(string serviceName, params Assembly[] assembliesWithServices)
            : base(serviceName, assembliesWithServices) { }

        /// <summary>Listens on urlBase (e.g. http://localhost:1337/ or http://*:1337/api/).</summary>
        public virtual ServiceStackHost Start(string urlBase)
        {
            if (!urlBase.EndsWith("/"))
                urlBase += "/";
            var hostStart = urlBase.IndexOf("://", StringComparison.Ordinal) + 3;
            _basePath = urlBase.Substring(urlBase.IndexOf('/', hostStart));
            _listener = new System.Net.HttpListener();
            _listener.Prefixes.Add(urlBase);
            _listener.Start();
            var listener = _listener;
            Task.Run(() => Listen(listener));
            return this;
        }

        private async Task Listen(System.Net.HttpListener listener)
        {
            while (listener.IsListening)
            {
                System.Net.HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (Exception)
                {
                    // A single broken connection must not end the listening loop.
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => ProcessRequest(context));
            }
        }

        public virtual void Stop()
        {
            var listener = Interlocked.Exchange(ref _listener, null);
            if (listener == null)
                return;
            listener.Stop();
            listener.Close();
        }

        public override void Dispose()
        {
            var listener = Interlocked.Exchange(ref _listener, null);
            listener?.Close();
            base.Dispose();
        }

        private void ProcessRequest(System.Net.HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            var pathInfo = "/" + (path.StartsWith(_basePath, StringComparison.OrdinalIgnoreCase) ? path.Substring(_basePath.Length) : path.TrimStart('/'));
            var req = new BasicRequest(context.Request, pathInfo);
            var res = (BasicResponse)req.Response;
            try
            {
                var vars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var predefined = s_predefinedRoute.Match(pathInfo);
                var requestType = predefined.Success
                    ? Metadata.GetOperation(predefined.Groups[2].Value)?.RequestType
                    : ServiceController.FindRoute(req.Verb, pathInfo, vars);
                if (requestType == null)
                {
                    res.StatusCode = 404;
                    res.Dto = new ErrorResponse { ResponseStatus = new ResponseStatus("NotFound", $"Handler for request not found: {req.Verb} {pathInfo}") };
                }
                else
                {
                    req.OperationName = requestType.Name;
                    var requestDto = CreateRequestDto(requestType, context.Request, vars);
                    req.Dto = requestDto;
                    try
                    {
                        res.Dto = ServiceController.Execute(requestDto, req);
                        if (predefined.Success && predefined.Groups[1].Value.Equals("oneway", StringComparison.OrdinalIgnoreCase))
                            res.Dto = null;
                    }
                    catch (Exception ex)
                    {
                        var error = ServiceController.HandleServiceException(requestDto, ex);
                        res.StatusCode = error.StatusCode;
                        res.Dto = error.Response;
                    }
                }
                WriteResponse(context.Response, res);
            }
            catch (Exception ex)
            {
                try
                {
                    OnUncaughtException(req, res, req.OperationName, ex);
                    WriteResponse(context.Response, res);
                }
                catch (Exception)
                {
                    // The connection may be gone; nothing more can be answered.
                }
            }
            finally
            {
                RequestContext.Instance.EndRequest();
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>JSON body first, then the query string, then the route's {vars}.</summary>
        private static object CreateRequestDto(Type requestType, System.Net.HttpListenerRequest request, Dictionary<string, string> vars)
        {
            object dto = null;
            if (request.HasEntityBody)
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                    body = reader.ReadToEnd();
                // Every non-empty body is read as JSON, whatever its Content-Type. ServiceStack
                // picks the deserializer by Content-Type and also fills the DTO from form-encoded
                // posts.
                if (!string.IsNullOrWhiteSpace(body))
                    dto = JsonSerializer.DeserializeFromString(body, requestType);
            }
            dto = dto ?? Activator.CreateInstance(requestType);
            foreach (string key in request.QueryString)
            {
                if (key != null)
                    SetProperty(dto, key, request.QueryString[key]);
            }
            foreach (var pair in vars)
                SetProperty(dto, pair.Key, pair.Value);
            return dto;
        }

        private static void SetProperty(object dto, string name, string value)
        {
            var prop = dto.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (prop == null || !prop.CanWrite)
                return;
            prop.SetValue(dto, prop.PropertyType == typeof(string) ? value : TypeSerializer.DeserializeFromString(value, prop.PropertyType));
        }

        private static void WriteResponse(System.Net.HttpListenerResponse response, BasicResponse res)
        {
            byte[] body;
            var contentType = res.ContentType;
            switch (res.Dto)
            {
                case null:
                    body = new byte[0];
                    if (res.StatusCode == 200)
                        res.StatusCode = 204;
                    break;
                case string text:
                    body = Encoding.UTF8.GetBytes(text);
                    contentType = contentType ?? MimeTypes.PlainText;
                    break;
                case byte[] bytes:
                    body = bytes;
                    contentType = contentType ?? MimeTypes.Binary;
                    break;
                default:
                    body = Encoding.UTF8.GetBytes(JsonSerializer.SerializeToString(res.Dto, res.Dto.GetType()));
                    contentType = contentType ?? MimeTypes.Json;
                    break;
            }
            response.StatusCode = res.StatusCode;
            if (!string.IsNullOrEmpty(res.StatusDescription))
                response.StatusDescription = res.StatusDescription;
            foreach (var header in res.Headers)
                response.AddHeader(header.Key, header.Value);
            if (contentType != null)
                response.ContentType = contentType.Contains("charset") || contentType == MimeTypes.Binary ? contentType : contentType + "; charset=utf-8";
            response.ContentLength64 = body.Length;
            if (body.Length > 0)
                response.OutputStream.Write(body, 0, body.Length);
        }
    }
}

namespace ServiceStack
{
    /// <summary>An app host that serves its services over HttpListener.</summary>
    public abstract class AppHostHttpListenerBase : Host.HttpListener.HttpListenerBase
    {
        protected AppHostHttpListenerBase(string serviceName, params Assembly[] assembliesWithServices)
            : base(serviceName, assembliesWithServices) { }
    }

    /// <summary>The self-hosted app host (requests handled on the thread pool).</summary>
    public abstract class AppSelfHostBase : AppHostHttpListenerBase
    {
        protected AppSelfHostBase(string serviceName, params Assembly[] assembliesWithServices)
            : base(serviceName, assembliesWithServices) { }
    }
}
