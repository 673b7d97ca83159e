/*
 * Routes URLs made of the scheme, a controller name, a slash, a method name and an optional '?'
 * payload to public methods of registered controllers. Controllers live in a static dictionary
 * keyed by ControllerName, ignoring case. HandleRequest finds the controller and picks a public
 * method by exact name through reflection. It decodes the payload into the method's first
 * parameter type and invokes the method on a background task. It returns true once the call is
 * queued, before it runs, and false when the URL cannot be routed.
 */
using Portable.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Portable
{
    public static class HybridRouteHandler
    {
        public static string UrlScheme { get; set; } = "hybrid:";

        static HybridRouteHandler()
        {
            Controllers = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        }

        public static void ClearControllers()
        {
            Controllers.Clear();
        }

        public static void RegisterController(IHybridController controller)
        {
            // Add throws when the name is already present, ignoring case.
            Controllers.Add(controller.ControllerName, controller);
        }

        public static T GetController<T>(string controllerName)
        {
            return ((T)Controllers[controllerName]);
        }

        public static bool HandleRequest(string url)
        {
            if (!url.StartsWith(UrlScheme)) return false;
            if (url == UrlScheme) return false;

            // Splits at the first '?' only, e.g. "hybrid:orders/get?a?b" gives "orders/get" and
            // "a?b".
            var parts = url.Substring(UrlScheme.Length).Split(new[] { '?' }, 2);
            var methodName = parts[0];
            var moduleName = null as string;
            // Without a slash, moduleName stays null and the URL is rejected below.
            if (methodName.Contains("/"))
            {
                var split = methodName.Split('/');
                moduleName = split[0];
                methodName = split[1];
            }
            if (moduleName == null || !Controllers.TryGetValue(moduleName, out var controller)) return false;

            var method = controller.GetType().GetRuntimeMethod(methodName);
            if (method == null) return false;
            var parameters = method.GetParameters();
            var requestType = parameters.FirstOrDefault()?.ParameterType;
            var data = null as object;
            var paramsIn = null as object[];

            if (requestType != null)
            {
                // A method that takes a parameter needs a payload after '?'.
                if (parts.Length < 2) return false;
                data = parts[1].DecodeHybridObject(requestType);
                paramsIn = new object[] { data };
            }

            // Exceptions from the call are only printed to the console; the caller has already
            // received true.
            Task.Run(() =>
            {
                try
                {
                    method.Invoke(controller, paramsIn);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            });

            return true;
        }

        private static Dictionary<string, Object> Controllers { get; set; }

        private static MethodInfo GetRuntimeMethod(this Type type, string name)
        {
            var methods = type.GetRuntimeMethods();
            foreach (var method in methods)
            {
                // Name match is case-sensitive and the first match wins.
                if (method.Name == name && method.IsPublic && !method.IsSpecialName && method.DeclaringType != typeof(object)) return method;
            }
            return null;
        }
    }
}
