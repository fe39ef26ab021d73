namespace Seltalia.Util.LogSystem
{
    /// <summary>
    /// Log levels.
    /// <list type="bullet">
    /// <item><term><see cref="Debug"/></term><description>log everything</description></item>
    /// <item><term><see cref="Info"/></term><description>log all but debugs</description></item>
    /// <item><term><see cref="Warn"/></term><description>log all but debugs and information</description></item>
    /// <item><term><see cref="Error"/></term><description>log only errors</description></item>
    /// <item><term><see cref="None"/></term><description>log nothing</description></item>
    /// </list>
    ///</summary>
    public enum LogLevel
    {
        /// <summary>log nothing</summary>
        None = 0,

        /// <summary>log only errors</summary>
        Error = 1,

        /// <summary>log all but debugs and information</summary>
        Warn = 2,

        /// <summary>log all but debugs</summary>
        Info = 3,

        /// <summary>log everything</summary>
        Debug = 4
    }
}
