using System;

namespace DRARILIA.HelperLib
{
    /// <summary>
    ///     Arg pattern of triggered events in Logger class
    /// </summary>
    public class MessageOutputEventArgs : EventArgs
    {
        /// <summary>
        ///     Getter and setter of loglevel feature
        /// </summary>
        public LogLevel LogLevel { get; set; }

        /// <summary>
        ///     Getter and setter for outpout message feature
        /// </summary>
        public string Message { get; set; }
    }
}
