// Stand-in for the OWIN app builder, which is not served here: it holds the message handler that
// the HttpListener host (WebApp.cs) hands every request to.
using System.Net.Http;

namespace Owin
{
    public interface IAppBuilder
    {
        IAppBuilder Use(HttpMessageHandler handler);
    }
}
