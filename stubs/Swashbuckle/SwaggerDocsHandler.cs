// Stand-in for Swashbuckle.Core (see HttpConfigurationExtensions.cs): builds the Swagger 2.0
// document from Web API's ApiExplorer.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json.Linq;

namespace Swashbuckle.Application
{
    public class SwaggerDocsHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration _config;
        private readonly SwaggerDocsConfig _docsConfig;

        public SwaggerDocsHandler(HttpConfiguration config, SwaggerDocsConfig docsConfig)
        {
            _config = config;
            _docsConfig = docsConfig;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var version = request.GetRouteData().Values["apiVersion"] as string;
            if (version != _docsConfig.Version)
                return Task.FromResult(request.CreateResponse(HttpStatusCode.NotFound));
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(GetDocument().ToString(), Encoding.UTF8, "application/json") });
        }

        public JObject GetDocument()
        {
            _config.EnsureInitialized();
            var paths = new JObject();
            foreach (var api in _config.Services.GetApiExplorer().ApiDescriptions)
            {
                // "api/jobs/{jobId}/failover?test_network={test_network}" gives the path "/api/jobs/{jobId}/failover"
                var path = "/" + Regex.Replace(api.RelativePath.Split('?')[0], @"\{(\w+)[^}]*\}", "{$1}");
                var pathItem = (JObject)paths[path] ?? (JObject)(paths[path] = new JObject());
                var parameters = new JArray(api.ParameterDescriptions.Select(p => GetParameter(p, path)));
                // Every operation gets a single 200 response, whereas Swashbuckle derives
                // responses from the action's return type.
                pathItem[api.HttpMethod.Method.ToLowerInvariant()] = new JObject
                {
                    ["operationId"] = api.ActionDescriptor.ControllerDescriptor.ControllerName + "_" + api.ActionDescriptor.ActionName,
                    ["parameters"] = parameters,
                    ["responses"] = new JObject { ["200"] = new JObject { ["description"] = "OK" } }
                };
            }

            // Only swagger, info and paths are written, whereas Swashbuckle also emits host,
            // schemes and definitions.
            return new JObject
            {
                ["swagger"] = "2.0",
                ["info"] = new JObject { ["version"] = _docsConfig.Version, ["title"] = _docsConfig.Title },
                ["paths"] = paths
            };
        }

        private static JObject GetParameter(ApiParameterDescription parameter, string path)
        {
            var location = path.IndexOf("{" + parameter.Name + "}", StringComparison.OrdinalIgnoreCase) >= 0 ? "path"
                : parameter.Source == ApiParameterSource.FromBody ? "body" : "query";
            var result = new JObject { ["name"] = parameter.Name, ["in"] = location, ["required"] = location == "path" || !parameter.ParameterDescriptor.IsOptional };
            // Body parameters get a bare object schema here, whereas Swashbuckle describes such
            // types in full under definitions.
            if (location == "body")
                result["schema"] = new JObject { ["type"] = "object" };
            else
                result["type"] = SchemaType(parameter.ParameterDescriptor.ParameterType);
            return result;
        }

        private static string SchemaType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(bool)) return "boolean";
            if (type == typeof(int) || type == typeof(long) || type == typeof(short)) return "integer";
            return "string";
        }
    }
}
