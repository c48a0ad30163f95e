// Stand-in for Swashbuckle.Core's page settings (see HttpConfigurationExtensions.cs). The page
// of this stand-in never calls a validator.
namespace Swashbuckle.Application
{
    public class SwaggerUiConfig
    {
        public void DisableValidator()
        {
        }
    }
}
