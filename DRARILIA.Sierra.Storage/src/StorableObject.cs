using Polenter.Serialization;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace DRARILIA.Sierra.Storage
{
    /// <summary>
    /// Offers the ability to save and load objects from predefined locations.
    /// </summary>
    /// <typeparam name="T">The type of the object.</typeparam>
    public abstract class StorableObject<T> where T : class
    {
        /// <summary>
        /// Saves the given object and stores it at the given location/path and store the object as the given storage type.
        /// </summary>
        /// <param name="location">The base location where the file should be stored.</param>
        /// <param name="filePath">The file to write to.</param>
        /// <param name="obj">The object to store.</param>
        /// <param name="storageType">The format of the output file</param>
        public static void Save(Location location, string filePath, T obj, StorageType storageType = StorageType.Xml)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");
            if (obj == null) throw new ArgumentNullException("obj");

            StorageFormater formater = new StorageFormater();
            formater.Write(typeof(T), obj, location, filePath, storageType);
        }

        /// <summary>
        /// Loads the an object from the given location/path.
        /// </summary>
        /// <param name="location">The base location where the object should be loaded from.</param>
        /// <param name="filePath">The file to write from.</param>
        /// <param name="storageType">The format of the input file.</param>
        /// <returns>The loaded object.</returns>
        public T LoadFrom(Location location, string filePath, StorageType storageType = StorageType.Xml)
        {
            return Load(location, filePath, storageType);
        }

        /// <summary>
        /// Loads the an object from the given location/path.
        /// </summary>
        /// <param name="location">The base location where the object should be loaded from.</param>
        /// <param name="filePath">The file to write from.</param>
        /// <param name="storageType">The format of the input file.</param>
        /// <returns>The loaded object.</returns>
        public static T Load(Location location, string filePath, StorageType storageType = StorageType.Xml)
        {
            StorageFormater formater = new StorageFormater();
            return (T)formater.Read(typeof(T), location, filePath, storageType);
        }
    }
}
