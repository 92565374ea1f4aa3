using System;
using System.Net;

namespace Valmebex.Communications.FTP.Http
{
    /// <summary>
    ///     The arguments of a received HTTP request.
    /// </summary>
    public class HttpRequestArgs : EventArgs
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="HttpRequestArgs"/> class.
        /// </summary>
        public HttpRequestArgs(HttpListenerRequest request)
        {
            Request = request;
        }

        /// <summary>
        ///     Gets the request.
        /// </summary>
        public HttpListenerRequest Request { get; private set; }
    }
}
