using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using IXVEVO.SSF.Common;

namespace IXVEVO.SSF.WebService
{
    /// <summary>
    /// Base of the servers: holds the router that finds a controller for a route.
    /// </summary>
    public abstract class SsfServer : ISsfServer
    {
        protected readonly IRouter Router = new ControllerRouter();

        public abstract void Start();
        public abstract void Stop();
    }

    /// <summary>
    /// Finds the controller whose class name is the route name followed by "Controller", in any
    /// loaded assembly, so "/pit" reaches PitController.
    /// </summary>
    public class ControllerRouter : IRouter
    {
        private readonly HashSet<string> _ignoredRoutes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Controller types found so far by route, so a request does not search every assembly again.
        private readonly ConcurrentDictionary<string, Type> _controllerTypes = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public void IgnoreRoute(string routeName)
        {
            _ignoredRoutes.Add(routeName);
        }

        public IController GetController(string routeName, string queryString, HttpListenerRequest request)
        {
            if (_ignoredRoutes.Contains(routeName))
                return null;
            Type type;
            if (!_controllerTypes.TryGetValue(routeName, out type))
            {
                // The name is compared first, so only a type of that name is loaded: some types of
                // other assemblies in the process do not load on every host.
                type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                    .FirstOrDefault(t => string.Equals(t.Name, routeName + "Controller", StringComparison.OrdinalIgnoreCase)
                        && typeof(IController).IsAssignableFrom(t) && !t.IsAbstract);
                if (type == null)
                    return null;
                _controllerTypes[routeName] = type;
            }
            var withQuery = type.GetConstructor(new[] { typeof(string), typeof(ICache<ScanResult>), typeof(HttpListenerRequest) });
            try
            {
                return withQuery != null
                    ? (IController)withQuery.Invoke(new object[] { queryString, ResultCache.Instance, request })
                    : (IController)Activator.CreateInstance(type);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
        }
    }

    /// <summary>
    /// Calls an action on a controller: no action is the default action, any other is the public
    /// method of that name (in any case) that takes no arguments.
    /// </summary>
    public static class Dispatcher
    {
        public static bool TryPerformAction(IController controller, string action, out object value)
        {
            value = null;
            if (action == null)
            {
                value = controller.DefaultAction();
                return true;
            }
            var method = controller.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => string.Equals(m.Name, action, StringComparison.OrdinalIgnoreCase)
                    && m.GetParameters().All(p => p.IsOptional) && !m.IsSpecialName);
            if (method == null)
                return false;
            try
            {
                value = method.Invoke(controller, method.GetParameters().Select(p => p.DefaultValue).ToArray());
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
            return true;
        }
    }
}
