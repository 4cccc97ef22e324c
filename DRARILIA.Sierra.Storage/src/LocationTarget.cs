/*
 * An immutable pairing of a Location with a path relative to it, fixed by the constructor.
 */
namespace DRARILIA.Sierra.Storage
{
    public class LocationTarget
    {
        public Location Location { get; private set; }
        public string Path { get; private set; }

        public LocationTarget(Location location, string path)
        {
            Location = location;
            Path = path;
        }
    }
}
