namespace DRARILIA.Sierra.Storage
{
    public enum Location
    {
        /// <summary>
        /// Predefined relativ location for bundled content (outside actual assembly directory).
        /// </summary>
        Content,

        /// <summary>
        /// Location of the actual assembly.
        /// </summary>
        Assembly,

        /// <summary>
        /// Predefined directory for user-specific content.
        /// </summary>
        User,

        /// <summary>
        /// The local file system: an absolute path stays as given, a relative one starts at the working directory.
        /// </summary>
        Local
    }

    /// <summary>
    /// Describes the format of a storage unit
    /// </summary>
    public enum StorageType
    {
        Xml,
        Text,
        SharpSerializer
    }
}
