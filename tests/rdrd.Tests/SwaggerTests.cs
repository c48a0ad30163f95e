/*
 * Checks the Swagger document and UI page the daemon serves: the document header, that every Web
 * API route declared in the daemon assembly appears among the document paths, the failover
 * parameter order, and that the page names each operation.
 */
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace rdrd.Tests
{
    [Collection("daemon")]
    public class SwaggerTests
    {
        private readonly Daemon _daemon;

        public SwaggerTests(Daemon daemon)
        {
            _daemon = daemon;
        }

        [Fact]
        public void Docs_describe_every_route_and_the_page_lists_every_operation()
        {
            var docs = _daemon.Json(HttpMethod.Get, "swagger/docs/v1");
            var page = _daemon.Text(_daemon.Send(HttpMethod.Get, "swagger/ui/index"));

            Assert.Equal("2.0", (string)docs["swagger"]);
            Assert.Equal("RDR Integrated API", (string)docs["info"]["title"]);
            Assert.Equal("v1", (string)docs["info"]["version"]);
            Assert.Contains("docs/v1", page);
            // Drops constraints inside braces and any trailing slash, so
            // "api/jobs/{jobId:int}/failover/" becomes "/api/jobs/{jobId}/failover".
            var routes = typeof(Startup).Assembly.GetTypes().Where(t => typeof(ApiController).IsAssignableFrom(t))
                .SelectMany(t => t.GetMethods()).Select(m => m.GetCustomAttribute<RouteAttribute>()).Where(r => r != null)
                .Select(r => "/" + Regex.Replace(r.Template, @"\{(\w+)[^}]*\}", "{$1}").TrimEnd('/')).Distinct().ToList();
            // Paths are compared without case and without a trailing slash.
            Assert.All(routes, route => Assert.Contains(((JObject)docs["paths"]).Properties(), p => p.Name.TrimEnd('/').ToLower() == route.ToLower()));

            var failover = docs["paths"]["/api/jobs/{jobId}/failover"]["post"]["parameters"];
            // The parameters are compared as an ordered sequence, so both their order and where
            // each one is sent (path, body or query) are checked.
            Assert.Equal(new[] { "jobId:path", "vmcrp:body", "test_network:query" }, failover.Select(p => p["name"] + ":" + p["in"]));
            // Builds strings such as "POST /api/jobs/{jobId}/failover": the upper-cased verb, then
            // the path as the document writes it.
            var operations = ((JObject)docs["paths"]).Properties().SelectMany(p => ((JObject)p.Value).Properties().Select(o => o.Name.ToUpper() + " " + p.Name));
            Assert.All(operations, operation => Assert.Contains(operation, page));
        }
    }
}
