using DRARILIA.HelperLib;

namespace DRARILIA.BackupManagerCore
{
    /// <summary>
    /// Doesn't do anything internal, is just implements ILogger to allow no actually logging.
    /// </summary>
    class DummyLogger : ILogger
    {
        /// <summary>
        /// Doesn't write anything.
        /// </summary>
        public void AddToLog(LogLevel level, string message, params object[] param)
        {
        }

        /// <summary>
        /// Doesn't write anything.
        /// </summary>
        public void CloseLog()
        {
            // Do nothing..
        }
    }
}
