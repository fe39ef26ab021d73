namespace Styx
{
    /// <summary>
    /// Codes the loader stores as retVal when it cannot run the launcher.
    /// </summary>
    internal enum ReturnCode
    {
        ERR = -1,
        ERR_INVALID_DLL_TITLE = -6,
        ERR_INVALID_DLL_VERSION = -7,
        ERR_INTERNAL = 192
    }
}
