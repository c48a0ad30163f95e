using System;
using System.Net;

namespace zenmerio.rdr.common
{
    /// <summary>
    /// An error that the API answers with its own status code
    /// </summary>
    public class RDRException : Exception
    {
        public HttpStatusCode HttpStatusCode { get; }

        public RDRException(string message, HttpStatusCode httpStatusCode) : base(message)
        {
            HttpStatusCode = httpStatusCode;
        }
    }
}
