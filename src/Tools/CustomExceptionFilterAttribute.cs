/*
 * Web API exception filter that turns each exception into an HTTP response whose body is the
 * exception's full message. The status code depends on the exception type, and only unexpected
 * exceptions are logged.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Filters;
using zenmerio.rdr.common;

namespace rdrd.Tools
{
    public class CustomExceptionFilterAttribute : ExceptionFilterAttribute
    {

        public override void OnException(HttpActionExecutedContext context)
        {
            // Type tests use "is", so derived types match too. For example, ArgumentNullException
            // falls into the 406 branch.
            if (context.Exception is HttpResponseException)
            {
                context.Response = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    Content = new StringContent(context.Exception.GetFullMessage()),
                };
            }
            else if (context.Exception is System.ArgumentException)
            {
                context.Response = new HttpResponseMessage(HttpStatusCode.NotAcceptable)
                {
                    Content = new StringContent(context.Exception.GetFullMessage()),
                };
            }
            else if (context.Exception is RDRException)
            {
                // The status code comes from the exception itself rather than being fixed here.
                context.Response = new HttpResponseMessage(((RDRException)context.Exception).HttpStatusCode)
                {
                    Content = new StringContent(context.Exception.GetFullMessage()),
                };
            }
            else
            {
                // Only this fallback branch logs the stack trace; the response body still carries
                // just the message.
                var msg = context.Exception.GetFullMessage() + " - " + context.Exception.StackTrace;
                Logger.Error(msg);

                context.Response = new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    Content = new StringContent(context.Exception.GetFullMessage()),
                };
            }
        }
    }

}
