// Stand-in for Swashbuckle.Core, which is not served here: it serves a Swagger 2.0 document built
// from Web API's ApiExplorer and a plain page listing the operations.
using System;
using System.Web.Http;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration config, Action<SwaggerDocsConfig> configure)
        {
            var docsConfig = new SwaggerDocsConfig();
            configure(docsConfig);
            var docs = new SwaggerDocsHandler(config, docsConfig);
            config.Routes.MapHttpRoute("swagger_docs", "swagger/docs/{apiVersion}", null, null, docs);
            return new SwaggerEnabledConfiguration(config, docs);
        }
    }
}
