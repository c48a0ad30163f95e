// Stand-in for Swashbuckle.Core's document settings (see HttpConfigurationExtensions.cs).
namespace Swashbuckle.Application
{
    public class SwaggerDocsConfig
    {
        public string Version { get; private set; }

        public string Title { get; private set; }

        /// <summary>
        /// Returns void here, unlike Swashbuckle, whose SingleApiVersion returns an InfoBuilder.
        /// </summary>
        public void SingleApiVersion(string version, string title)
        {
            Version = version;
            Title = title;
        }
    }
}
