// Replacement for the ServiceStack client types that CyviVik.Beleg uses (RouteAttribute, IReturn<T>,
// JsonServiceClient), which the registry here does not serve: only the members the program calls.
// JSON and HTTP are done by ServiceStack.Text.
using System;
using System.Reflection;
using ServiceStack.Text;

namespace ServiceStack
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string path, string verbs)
        {
            Path = path;
            Verbs = verbs;
        }

        public string Path { get; }
        public string Verbs { get; }
    }

    public interface IReturn<TResponse> { }

    public class JsonServiceClient : IDisposable
    {
        private readonly string baseUrl;

        public JsonServiceClient(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        /// <summary>POST des Requests als JSON an baseUrl + Route des Request-Typs, Antwort als TResponse</summary>
        public TResponse Post<TResponse>(IReturn<TResponse> request)
        {
            var route = request.GetType().GetCustomAttribute<RouteAttribute>();
            var json = baseUrl.CombineWith(route.Path)
                .PostJsonToUrl(JsonSerializer.SerializeToString(request, request.GetType()));
            return json.FromJson<TResponse>();
        }

        public void Dispose() { }
    }
}
