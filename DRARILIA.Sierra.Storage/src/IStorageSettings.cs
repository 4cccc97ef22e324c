namespace DRARILIA.Sierra.Storage
{
    /// <summary>
    /// Offers storage paths for all locations.
    /// </summary>
    public interface IStorageSettings
    {
        string GetPath(Location location);
        string ContentDirectory { get; }
    }
}
