using System;
using System.Net;

namespace Valmebex.Communications.FTP.Http
{
    /// <summary>
    ///     The arguments of a relayed request whose response is sent.
    /// </summary>
    public class HttpResponseCompleteArgs : EventArgs
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="HttpResponseCompleteArgs"/> class.
        /// </summary>
        public HttpResponseCompleteArgs(HttpListenerResponse response, bool succeeded)
        {
            Response = response;
            Succeeded = succeeded;
        }

        /// <summary>
        ///     Gets the closed response.
        /// </summary>
        public HttpListenerResponse Response { get; private set; }

        /// <summary>
        ///     Gets whether the FTP server's final reply was positive.
        /// </summary>
        public bool Succeeded { get; private set; }
    }
}
