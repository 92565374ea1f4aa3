using System;
using System.Net;

namespace Valmebex.Communications.FTP
{
    /// <summary>
    ///     The address of an FTP server and the login to use on it.
    /// </summary>
    public class FtpClientSettings
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="FtpClientSettings"/> class.
        /// </summary>
        public FtpClientSettings(Uri uri, NetworkCredential credential)
        {
            Uri = uri;
            Credential = credential;
        }

        /// <summary>
        ///     Gets the FTP server's URI.
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        ///     Gets the login.
        /// </summary>
        public NetworkCredential Credential { get; private set; }
    }
}
