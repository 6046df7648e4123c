// Stand-in for ServiceStack (ServiceStack.Host): the table of services, operations and routes, and
// the dispatch of a request DTO to its service method through the request filters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using ServiceStack.Logging;
using ServiceStack.Messaging;
using ServiceStack.Web;

namespace ServiceStack.Host
{
    public class Operation
    {
        public Type RequestType { get; set; }
        public Type ResponseType { get; set; }
        public Type ServiceType { get; set; }
        /// <summary>Service method per verb: "ANY", "POST".</summary>
        public Dictionary<string, MethodInfo> Actions { get; } = new Dictionary<string, MethodInfo>();
    }

    public class ServiceMetadata
    {
        public List<Operation> Operations { get; } = new List<Operation>();

        public Operation GetOperation(Type requestType) => Operations.FirstOrDefault(o => o.RequestType == requestType);

        public Operation GetOperation(string requestName)
            => Operations.FirstOrDefault(o => string.Equals(o.RequestType.Name, requestName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>A [Route] path; {Name} segments fill the DTO property of that name.</summary>
    public class RestPath
    {
        private readonly string[] _segments;

        public RestPath(Type requestType, string path, string verbs = null)
        {
            RequestType = requestType;
            Path = path;
            Verbs = verbs?.ToUpperInvariant().Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            _segments = Split(path);
        }

        public Type RequestType { get; }
        public string Path { get; }
        public string[] Verbs { get; }

        internal static string[] Split(string path) => (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>-1 if the path doesn't match, else the number of literal segments matched.</summary>
        public int Match(string verb, string[] segments, Dictionary<string, string> vars)
        {
            // A route matches only a path with exactly as many segments, and each {Name} takes one
            // whole segment. ServiceStack also accepts a wildcard {Name*} segment that takes the
            // rest of the path, but here it is just one more plain variable.
            if (segments.Length != _segments.Length || (Verbs != null && !Verbs.Contains(verb.ToUpperInvariant())))
                return -1;
            var score = 0;
            for (var i = 0; i < segments.Length; i++)
            {
                var own = _segments[i];
                if (own.StartsWith("{") && own.EndsWith("}"))
                    vars[own.Substring(1, own.Length - 2)] = Uri.UnescapeDataString(segments[i]);
                else if (string.Equals(own, segments[i], StringComparison.OrdinalIgnoreCase))
                    score++;
                else
                    return -1;
            }
            return score;
        }
    }

    public class ServiceController
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(ServiceController));
        private readonly ServiceStackHost _appHost;
        private readonly List<RestPath> _restPaths = new List<RestPath>();

        public ServiceController(ServiceStackHost appHost)
        {
            _appHost = appHost;
        }

        public List<RestPath> RestPaths => _restPaths;

        /// <summary>Adds the service's Any/Post methods with one parameter as operations.</summary>
        public void RegisterService(Type serviceType, params string[] atRestPaths)
        {
            foreach (var method in serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                var verb = method.Name.ToUpperInvariant();
                var parameters = method.GetParameters();
                // Only methods named Any or Post become actions in this stub. ServiceStack also
                // registers Get, Put, Delete, Patch and the other verb-named methods, so a
                // Get(Dto) method here is never called.
                if ((verb != "ANY" && verb != "POST") || parameters.Length != 1)
                    continue;
                var requestType = parameters[0].ParameterType;
                var operation = _appHost.Metadata.GetOperation(requestType);
                if (operation == null)
                {
                    operation = new Operation { RequestType = requestType, ServiceType = serviceType };
                    operation.ResponseType = GetResponseType(requestType, method);
                    _appHost.Metadata.Operations.Add(operation);
                    foreach (RouteAttribute route in requestType.GetCustomAttributes(typeof(RouteAttribute), true))
                        _restPaths.Add(new RestPath(requestType, route.Path, route.Verbs));
                    foreach (var path in atRestPaths ?? new string[0])
                        _restPaths.Add(new RestPath(requestType, path));
                }
                operation.ServiceType = serviceType;
                operation.Actions[verb] = method;
            }
            _appHost.Container.RegisterTransient(serviceType);
        }

        /// <summary>From IReturn&lt;T&gt;, else the method's return type, else the DTO named {Request}Response beside it.</summary>
        private static Type GetResponseType(Type requestType, MethodInfo method)
        {
            var iReturn = requestType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IReturn<>));
            if (iReturn != null)
                return iReturn.GetGenericArguments()[0];
            if (method.ReturnType != typeof(object) && method.ReturnType != typeof(void))
                return method.ReturnType;
            return requestType.Assembly.GetType(requestType.FullName + "Response");
        }

        /// <summary>The request type of the best matching route (most literal segments), or null.</summary>
        public Type FindRoute(string verb, string pathInfo, Dictionary<string, string> vars)
        {
            var segments = RestPath.Split(pathInfo);
            RestPath best = null;
            Dictionary<string, string> bestVars = null;
            var bestScore = -1;
            foreach (var restPath in _restPaths)
            {
                var candidateVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var score = restPath.Match(verb, segments, candidateVars);
                if (score > bestScore)
                {
                    best = restPath;
                    bestScore = score;
                    bestVars = candidateVars;
                }
            }
            if (best == null)
                return null;
            foreach (var pair in bestVars)
                vars[pair.Key] = pair.Value;
            return best.RequestType;
        }

        /// <summary>
        /// Runs the message's body through its service (as POST) and returns the response; a failure
        /// comes back as an <see cref="HttpError"/> whose Response is the error response DTO. A body
        /// that is an array of request DTOs runs each of them and returns their responses as object[].
        /// </summary>
        public object ExecuteMessage(IMessage mqMessage)
        {
            var body = mqMessage.Body;
            try
            {
                if (body is Array batch && _appHost.Metadata.GetOperation(body.GetType()) == null)
                    return batch.Cast<object>().Select(dto => Execute(dto, new BasicRequest(dto, mqMessage))).ToArray();
                return Execute(body, new BasicRequest(body, mqMessage));
            }
            catch (Exception ex)
            {
                return HandleServiceException(body, ex);
            }
        }

        /// <summary>
        /// Runs the request filters and the service method for the request DTO; exceptions pass on.
        /// A filter that ends the request with a status below 400 answers with res.Dto.
        /// </summary>
        public object Execute(object requestDto, IRequest req)
        {
            var operation = requestDto == null ? null : _appHost.Metadata.GetOperation(requestDto.GetType());
            if (operation == null)
                throw new NotImplementedException($"Unable to resolve service '{requestDto?.GetType().Name}'");
            if (!operation.Actions.TryGetValue(req.Verb.ToUpperInvariant(), out var method) && !operation.Actions.TryGetValue("ANY", out method))
                throw new NotImplementedException($"Could not find method {req.Verb}({operation.RequestType.Name}) or Any({operation.RequestType.Name}) on {operation.ServiceType.Name}");

            req.Dto = requestDto;
            var res = req.Response;
            var filters = GetAttributes<RequestFilterAttribute>(operation.ServiceType, method).OrderBy(f => f.Priority);
            // Here every global request filter runs first, and then the attribute filters in
            // Priority order. ServiceStack runs filter attributes with a negative Priority before
            // the global filters, and the rest after them.
            foreach (var filter in _appHost.GlobalRequestFilters.Select(f => (Action<IRequest, IResponse, object>)f)
                         .Concat(filters.Select(f => (Action<IRequest, IResponse, object>)f.Execute)))
            {
                filter(req, res, requestDto);
                if (res.IsClosed)
                {
                    if (res.StatusCode < 400)
                        return res.Dto;
                    throw new HttpError(res.StatusCode, res.StatusCode.ToString(), res.StatusDescription) { Response = res.Dto };
                }
            }

            // Only response filter attributes run in this stub. ServiceStack also runs the host's
            // global response filters on the response.
            var responseFilters = GetAttributes<ResponseFilterAttribute>(operation.ServiceType, method).OrderBy(f => f.Priority).ToList();
            object response;
            var service = _appHost.Container.TryResolve(operation.ServiceType);
            try
            {
                if (service is Service ssService)
                    ssService.Request = req;
                response = method.Invoke(service, new[] { requestDto });
            }
            catch (Exception ex)
            {
                var error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                if (responseFilters.Count > 0)
                {
                    var errorResponse = CreateErrorResponse(requestDto, error);
                    responseFilters.ForEach(f => f.Execute(req, res, errorResponse));
                }
                ExceptionDispatchInfo.Capture(error).Throw();
                throw;
            }
            finally
            {
                (service as IDisposable)?.Dispose();
            }
            responseFilters.ForEach(f => f.Execute(req, res, response));
            return response;
        }

        private IEnumerable<T> GetAttributes<T>(Type serviceType, MethodInfo method) where T : Attribute
        {
            foreach (var attr in serviceType.GetCustomAttributes(typeof(T), true).Concat(method.GetCustomAttributes(typeof(T), true)))
            {
                _appHost.Container.AutoWire(attr);
                yield return (T)attr;
            }
        }

        /// <summary>Logs the service's failure and turns it into an HttpError.</summary>
        public HttpError HandleServiceException(object requestDto, Exception ex)
        {
            s_log.Error($"Service {requestDto?.GetType().Name} failed: {ex.Message}", ex);
            return ToHttpError(requestDto, ex);
        }

        /// <summary>The failure as an HttpError that carries the error response DTO.</summary>
        public HttpError ToHttpError(object requestDto, Exception ex)
        {
            var error = ex as HttpError ?? new HttpError(GetStatusCode(ex), ex.GetType().Name, ex.Message, ex);
            if (error.Response == null)
                error.Response = CreateErrorResponse(requestDto, ex);
            return error;
        }

        public static int GetStatusCode(Exception ex)
        {
            if (ex is IHasStatusCode hasStatusCode)
                return hasStatusCode.StatusCode;
            // A NotImplementedException, which Execute throws for an unknown DTO or verb, gives
            // 500 here, and so does UnauthorizedAccessException. ServiceStack maps these to 405
            // and 403.
            return ex is ArgumentException || ex is SerializationException ? 400 : 500;
        }

        /// <summary>
        /// The request's response type with ResponseStatus set, or an ErrorResponse where that type
        /// is unknown or has no ResponseStatus.
        /// </summary>
        public object CreateErrorResponse(object requestDto, Exception ex)
        {
            var status = ex.ToResponseStatus();
            var responseType = requestDto == null ? null : _appHost.Metadata.GetOperation(requestDto.GetType())?.ResponseType;
            var statusProperty = responseType?.GetProperty("ResponseStatus");
            if (statusProperty == null || statusProperty.PropertyType != typeof(ResponseStatus) || !statusProperty.CanWrite
                || responseType.IsAbstract || responseType.GetConstructor(Type.EmptyTypes) == null)
                return new ErrorResponse { ResponseStatus = status };
            var response = Activator.CreateInstance(responseType);
            statusProperty.SetValue(response, status);
            return response;
        }
    }
}
