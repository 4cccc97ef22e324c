namespace DRARILIA.HelperLib
{
    /// <summary>
    ///     Provides access to necessary logging functions
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        ///     Writes the content in format to the log files
        /// </summary>
        void AddToLog(LogLevel level, string message, params object[] param);
        /// <summary>
        ///      Close logging
        /// </summary>
        void CloseLog();
        
    }    
}
