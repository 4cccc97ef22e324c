/*
 * Supplies the base directory for each Location. Assembly, Content and User are all derived from
 * the directory of the assembly containing this class, while Local follows the process working
 * directory. For example, with the assembly in /app and "Data" as the content directory, Content
 * resolves to /app/Data and User to /app/User.
 */
using System;
using System.IO;
using System.Reflection;

namespace DRARILIA.Sierra.Storage
{
    public class StorageSettings : IStorageSettings
    {
        private readonly string _assemblyPath;
        private readonly string _userPath;

        public string ContentDirectory { get; private set; }

        public string GetPath(Location location)
        {
            switch (location)
            {
                case Location.Assembly:
                    return _assemblyPath;
                case Location.Content:
                    return Path.Combine(_assemblyPath, ContentDirectory);
                case Location.User:
                    return _userPath;
                case Location.Local:
                    return Environment.CurrentDirectory;
            }

            // Reached only for values outside the four declared members.
            throw new ArgumentException("location");
        }

        public StorageSettings(string contentDirectory)
        {
            // GetExecutingAssembly is the assembly that contains this code, not necessarily the
            // application's entry assembly.
            var assembly = Assembly.GetExecutingAssembly();
            _assemblyPath = Path.GetDirectoryName(assembly.Location);
            // Path.GetDirectoryName returns null when the location is a root directory.
            if (_assemblyPath == null)
                throw new InvalidOperationException(string.Format("Unable to extract path from location: {0}", assembly.Location));
            _userPath = Path.Combine(_assemblyPath, "User");
            ContentDirectory = contentDirectory;
        }
    }
}
