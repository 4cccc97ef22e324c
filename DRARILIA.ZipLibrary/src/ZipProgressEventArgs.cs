using System;

namespace DRARILIA.ZipLibrary
{
    /// <summary>
    ///     Arg pattern of the progress events in ZipHelper
    /// </summary>
    public class ZipProgressEventArgs : EventArgs
    {
        /// <summary>
        ///     Progress of the current archive against 100
        /// </summary>
        public int Percent { get; set; }
    }
}
