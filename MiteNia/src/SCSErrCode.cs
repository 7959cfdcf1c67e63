namespace MiteNia
{
    /// <summary>
    /// Errors the client finds in a reply itself. They lie outside the server's retCode values.
    /// </summary>
    public enum SCSErrCode
    {
        ERR_FILEMETAPARSER_GETROOTTAG_FAIL = -10001,
    }
}
