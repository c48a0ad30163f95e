// Stand-in for Swashbuckle.Core (see HttpConfigurationExtensions.cs): serves the page of
// operations on swagger/ui/index.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace Swashbuckle.Application
{
    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration _config;
        private readonly SwaggerDocsHandler _docs;

        public SwaggerEnabledConfiguration(HttpConfiguration config, SwaggerDocsHandler docs)
        {
            _config = config;
            _docs = docs;
        }

        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure)
        {
            configure(new SwaggerUiConfig());
            _config.Routes.MapHttpRoute("swagger_ui", "swagger/ui/{*assetPath}", null, null, new SwaggerUiHandler(_docs));
        }

        private class SwaggerUiHandler : HttpMessageHandler
        {
            private readonly SwaggerDocsHandler _docs;

            public SwaggerUiHandler(SwaggerDocsHandler docs)
            {
                _docs = docs;
            }

            /// <summary>
            /// Every path under swagger/ui, not only index, gets this same page built from the
            /// current document, whereas Swashbuckle serves the swagger-ui application and its
            /// static assets there.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var document = _docs.GetDocument();
                var link = "../docs/" + document["info"]["version"];
                var html = new StringBuilder($"<html><head><title>{WebUtility.HtmlEncode((string)document["info"]["title"])}</title></head><body>");
                html.Append($"<h1>{WebUtility.HtmlEncode((string)document["info"]["title"])}</h1><p><a href=\"{link}\">{link}</a></p><ul>");
                foreach (var path in ((JObject)document["paths"]).Properties())
                    foreach (var operation in ((JObject)path.Value).Properties())
                        html.Append($"<li>{operation.Name.ToUpperInvariant()} {WebUtility.HtmlEncode(path.Name)}</li>");
                html.Append("</ul></body></html>");
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(html.ToString(), Encoding.UTF8, "text/html") });
            }
        }
    }
}
