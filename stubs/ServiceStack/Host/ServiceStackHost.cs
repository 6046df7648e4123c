// Stand-in for ServiceStack: the app host (services from the assemblies handed to it, container,
// plugins, in-process execution), its interface for plugins, and the static access to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Funq;
using ServiceStack.Caching;
using ServiceStack.Host;
using ServiceStack.IO;
using ServiceStack.VirtualPath;
using ServiceStack.Web;

namespace ServiceStack
{
    public interface IPlugin
    {
        void Register(IAppHost appHost);
    }

    public interface IAppHost
    {
        void Register<T>(T instance);
        T TryResolve<T>();
        ServiceMetadata Metadata { get; }
        List<IPlugin> Plugins { get; }
        /// <summary>Run before every service, before the filter attributes.</summary>
        List<Action<IRequest, IResponse, object>> GlobalRequestFilters { get; }
        IVirtualPathProvider VirtualPathProvider { get; set; }
        void RegisterService(Type serviceType, params string[] atRestPaths);
    }

    public abstract class ServiceStackHost : IAppHost, IDisposable
    {
        private readonly Assembly[] _assembliesWithServices;
        private bool _initialized;

        protected ServiceStackHost(string serviceName, params Assembly[] assembliesWithServices)
        {
            ServiceName = serviceName;
            _assembliesWithServices = assembliesWithServices;
            Container = new Container();
            Metadata = new ServiceMetadata();
            ServiceController = new ServiceController(this);
            HostContext.AppHost = this;
        }

        public string ServiceName { get; }
        public Container Container { get; }
        public ServiceMetadata Metadata { get; }
        public ServiceController ServiceController { get; }
        public List<IPlugin> Plugins { get; } = new List<IPlugin>();
        public List<Action<IRequest, IResponse, object>> GlobalRequestFilters { get; } = new List<Action<IRequest, IResponse, object>>();
        public IVirtualPathProvider VirtualPathProvider { get; set; }

        public abstract void Configure(Container container);

        /// <summary>
        /// Registers the services of the host's assemblies, runs Configure, then the plugins (also
        /// those added in Configure). An in-memory cache client stands in when none is registered.
        /// </summary>
        public virtual ServiceStackHost Init()
        {
            if (_initialized)
                return this;
            HostContext.AppHost = this;
            foreach (var type in _assembliesWithServices.SelectMany(a => a.GetTypes()))
            {
                if (!type.IsAbstract && typeof(Service).IsAssignableFrom(type))
                    ServiceController.RegisterService(type);
            }

            Configure(Container);

            if (!Container.Exists(typeof(ICacheClient)))
                Container.Register<ICacheClient>(new MemoryCacheClient());
            if (VirtualPathProvider == null)
                VirtualPathProvider = new FileSystemVirtualPathProvider(this, AppDomain.CurrentDomain.BaseDirectory);
            for (var i = 0; i < Plugins.Count; i++)
                Plugins[i].Register(this);

            _initialized = true;
            return this;
        }

        public void RegisterService(Type serviceType, params string[] atRestPaths)
            => ServiceController.RegisterService(serviceType, atRestPaths);

        public void Register<T>(T instance) => Container.Register(instance);

        public T Resolve<T>() => Container.Resolve<T>();

        public T TryResolve<T>() => Container.TryResolve<T>();

        /// <summary>Runs the request DTO through its service in process (as POST); exceptions pass on.</summary>
        public object ExecuteService(object requestDto)
            => ServiceController.Execute(requestDto, new BasicRequest(requestDto));

        /// <summary>
        /// Called for a failure outside the service (unreadable request, writing the answer);
        /// answers with the error response and ends the request.
        /// </summary>
        public virtual void OnUncaughtException(IRequest httpReq, IResponse httpRes, string operationName, Exception ex)
        {
            if (httpRes.IsClosed)
                return;
            var error = ServiceController.ToHttpError(httpReq.Dto, ex);
            httpRes.StatusCode = error.StatusCode;
            httpRes.Dto = error.Response;
            httpRes.EndRequest();
        }

        /// <summary>Text for the given key in the request's language; the key itself unless overridden.</summary>
        public virtual string ResolveLocalizedString(string text, IRequest request) => text;

        public virtual void Dispose()
        {
            Container.Dispose();
            if (HostContext.AppHost == this)
                HostContext.AppHost = null;
        }
    }

    public static class HostContext
    {
        public static ServiceStackHost AppHost { get; internal set; }

        public static ServiceController ServiceController => AssertAppHost().ServiceController;

        public static Container Container => AssertAppHost().Container;

        public static T Resolve<T>() => Container.Resolve<T>();

        public static T TryResolve<T>() => AppHost == null ? default(T) : AppHost.Container.TryResolve<T>();

        private static ServiceStackHost AssertAppHost()
            => AppHost ?? throw new InvalidOperationException("No app host has been created.");
    }

    public static class AppHostExtensions
    {
        public static Container GetContainer(this IAppHost appHost) => (appHost as ServiceStackHost)?.Container ?? HostContext.Container;

        public static void RegisterService<TService>(this IAppHost appHost, params string[] atRestPaths)
            => appHost.RegisterService(typeof(TService), atRestPaths);

        /// <summary>The text in the request's language, as the app host resolves it.</summary>
        public static string Localize(this string text, IRequest request = null)
            => HostContext.AppHost?.ResolveLocalizedString(text, request) ?? text;
    }
}
