namespace Valmebex.Communications.FTP.Storage
{
    /// <summary>
    ///     One entry of a directory listing.
    /// </summary>
    public class FtpStorage
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="FtpStorage"/> class.
        /// </summary>
        public FtpStorage(string fullPath, bool isDirectory)
        {
            FullPath = fullPath;
            IsDirectory = isDirectory;
        }

        /// <summary>
        ///     Gets the entry's path, as it can be listed in turn.
        /// </summary>
        public string FullPath { get; private set; }

        /// <summary>
        ///     Gets whether the entry is a directory.
        /// </summary>
        public bool IsDirectory { get; private set; }
    }
}
