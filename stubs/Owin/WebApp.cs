// Stand-in for Microsoft.Owin.Hosting, which is not served here: an HttpListener on the url that
// hands every request to the handler the startup class registers.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public class WebApp : IAppBuilder, IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private HttpMessageInvoker _invoker;
        private int _serving;

        public static IDisposable Start<TStartup>(string url)
        {
            var app = new WebApp();
            typeof(TStartup).GetMethod("Configuration").Invoke(Activator.CreateInstance<TStartup>(), new object[] { app });
            app._listener.Prefixes.Add(url.TrimEnd('/') + "/");
            app._listener.Start();
            Task.Run(app.Listen);
            return app;
        }

        /// <summary>
        /// Each call replaces the handler of an earlier one, so only the last registration serves
        /// requests; OWIN's IAppBuilder.Use instead chains every middleware in order.
        /// </summary>
        public IAppBuilder Use(HttpMessageHandler handler)
        {
            _invoker = new HttpMessageInvoker(handler);
            return this;
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Interlocked.Increment(ref _serving);
                var _ = Task.Run(() => Serve(context));
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
                var body = new MemoryStream();
                await context.Request.InputStream.CopyToAsync(body);
                request.Content = new ByteArrayContent(body.ToArray());
                foreach (string name in context.Request.Headers)
                {
                    var values = context.Request.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values))
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                }

                using (var response = await _invoker.SendAsync(request, CancellationToken.None))
                {
                    context.Response.StatusCode = (int)response.StatusCode;
                    var headers = response.Content == null ? response.Headers : response.Headers.Concat(response.Content.Headers);
                    foreach (var header in headers.Where(h => h.Key != "Transfer-Encoding" && h.Key != "Content-Length"))
                        context.Response.Headers.Add(header.Key, string.Join(", ", header.Value));
                    var bytes = response.Content == null ? new byte[0] : await response.Content.ReadAsByteArrayAsync();
                    context.Response.ContentLength64 = bytes.Length;
                    await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                }
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
                Interlocked.Decrement(ref _serving);
            }
        }

        public void Dispose()
        {
            // Requests still being served, api/jobs/exit among them, finish their reply first.
            SpinWait.SpinUntil(() => Volatile.Read(ref _serving) == 0, 5000);
            _listener.Stop();
        }
    }
}
