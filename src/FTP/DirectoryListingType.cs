namespace Valmebex.Communications.FTP
{
    /// <summary>
    ///     The format of a directory listing's lines.
    /// </summary>
    public enum DirectoryListingType
    {
        Unknown,
        Unix,
        Windows
    }
}
