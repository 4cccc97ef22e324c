using System;
using System.IO;

namespace DRARILIA.Sierra.Storage
{
    /// <summary>
    /// Wrapper for all file operations on the local filesystem.
    /// This hides all path infos and allowes relative paths.
    /// </summary>
    public static class File
    {
        private static IStorageSettings _settings;

        public static void Initialize(IStorageSettings settings)
        {
            _settings = settings;
        }

        /// <summary>Opens a binary file, reads the contents of the file into a byte array, and then closes the file.</summary>
        /// <returns>A byte array containing the contents of the file.</returns>
        /// <param name="location">The location where the file should be found.</param>
        /// <param name="filePath">The file to open for reading.</param>
        /// <exception cref="T:System.ArgumentException">
        ///   <paramref name="path" /> is an empty string (""), contains only white space, or contains one or more invalid characters. -or-<paramref name="path" /> refers to a non-file device, such as "con:", "com1:", "lpt1:", etc. in an NTFS environment.</exception>
        /// <exception cref="T:System.ArgumentNullException">
        ///   <paramref name="path" /> is null.</exception>
        /// <exception cref="T:System.IO.PathTooLongException">In the .NET for Windows Store apps or the Portable Class Library, catch the base class exception, <see cref="T:System.IO.IOException" />, instead.<paramref name="path" /> exceeds the system-defined maximum length. For example, on Windows-based platforms, paths must not exceed 248 characters.</exception>
        /// <exception cref="T:System.IO.DirectoryNotFoundException">The specified path is invalid (for example, it is on an unmapped drive).</exception>
        /// <exception cref="T:System.UnauthorizedAccessException">
        ///   <paramref name="path" /> specified a directory.-or-The caller does not have the required permission.</exception>
        /// <exception cref="T:System.IO.FileNotFoundException">
        ///   <paramref name="path" /> was not found.</exception>
        /// <exception cref="T:System.NotSupportedException">
        ///   <paramref name="path" /> is in an invalid format.</exception>
        /// <exception cref="T:System.IO.IOException">An I/O error occurred while opening the file.</exception>
        /// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission. </exception>
        public static byte[] ReadAllBytes(Location location, string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");
            string targetPath = Prepare(location, filePath);
            return System.IO.File.ReadAllBytes(targetPath);
        }

        /// <summary>Creates a new file, writes the specified byte array to the file, and then closes the file. If the target file already exists, it is overwritten.</summary>
        /// <param name="location">The location where the file should be found.</param>
        /// <param name="filePath">The file to write to.</param>
        /// <param name="serialize">The bytes to write to the file.</param>
        /// <exception cref="T:System.ArgumentException">
        ///   <paramref name="path" /> is an empty string (""), contains only white space, or contains one or more invalid characters. -or-<paramref name="path" /> refers to a non-file device, such as "con:", "com1:", "lpt1:", etc. in an NTFS environment.</exception>
        /// <exception cref="T:System.ArgumentNullException">
        ///   <paramref name="path" /> is null.</exception>
        /// <exception cref="T:System.IO.PathTooLongException">
        ///   <paramref name="path" /> exceeds the system-defined maximum length. For example, on Windows-based platforms, paths must not exceed 248 characters.</exception>
        /// <exception cref="T:System.IO.DirectoryNotFoundException">The specified path is invalid, (for example, it is an unmapped drive).</exception>
        /// <exception cref="T:System.IO.IOException">An I/O error occurred while opening the file.-or-The file exists and is set to read-only.</exception>
        /// <exception cref="T:System.UnauthorizedAccessException">
        ///   <paramref name="path" /> specified a directory.-or-The caller does not have the required permission.-or-<paramref name="path" /> specified a file that is read-only.</exception>
        /// <exception cref="T:System.NotSupportedException">
        ///   <paramref name="path" /> is in an invalid format.</exception>
        /// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission.</exception>
        public static void WriteAllBytes(Location location, string filePath, byte[] serialize)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");
            string targetPath = Prepare(location, filePath);
            System.IO.File.WriteAllBytes(targetPath, serialize);
        }

        /// <summary>
        /// Reads the content of the given location+path as a string.
        /// </summary>
        /// <param name="location">The location where the file should be found.</param>
        /// <param name="filePath">The file to write to.</param>
        /// <returns>The whole content of the file.</returns>
        public static string ReadAllText(Location location, string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");
            string targetPath = Prepare(location, filePath);
            return System.IO.File.ReadAllText(targetPath);
        }

        /// <summary>
        /// Writes a whole content as a string to given location+path. Already existing files will be overridden!
        /// </summary>
        /// <param name="location">The location where the file should be stored.</param>
        /// <param name="filePath">The file to write to.</param>
        /// <param name="newContent">The content that should be written to the file.</param>
        public static void WriteAllText(Location location, string filePath, string newContent)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");
            string targetPath = Prepare(location, filePath);
            System.IO.File.WriteAllText(targetPath, newContent);
        }

        public static bool Exists(Location location, string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");
            string targetPath = Prepare(location, filePath);
            return System.IO.File.Exists(targetPath);
        }

        public static void Delete(Location location, string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");
            string targetPath = Prepare(location, filePath);
            System.IO.File.Delete(targetPath);
        }

        public static string[] ReadAllLines(Location location, string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");
            string targetPath = Prepare(location, filePath);
            return System.IO.File.ReadAllLines(targetPath);
        }

        public static void WriteAllLines(Location location, string filePath, string[] lines)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");
            string targetPath = Prepare(location, filePath);
            System.IO.File.WriteAllLines(targetPath, lines);
        }

        public static void AppendAllText(Location location, string filePath, string content)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");
            string targetPath = Prepare(location, filePath);
            System.IO.File.AppendAllText(targetPath, content);
        }

        public static Stream OpenRead(Location location, string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("path");
            string targetPath = Prepare(location, path);
            return System.IO.File.OpenRead(targetPath);
        }



        #region Prepare

        internal static string Prepare(Location location, string path)
        {
            if (path == null) throw new ArgumentNullException("path");
            if (_settings == null) throw new InvalidOperationException("Please iniatialize file first: File.Initialize(..)!");

            var directory = _settings.GetPath(location);

            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            return Path.Combine(directory, path);
        }

        #endregion
    }
}
