/*
 * Finds the files directly inside one directory that match any of several wildcard patterns
 * written as one string separated by "|". The string form of GetFiles does the search, calling
 * Directory.GetFiles once per pattern and merging results without duplicates. The params forms
 * join their non-empty patterns with "|" and pass the result on. GetFilesAsSystemInfo checks that
 * the directory exists, then wraps the files matching its patterns, or the .zip and .pie files
 * when none is given, as FileInfo objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DRARILIA.HelperLib;

namespace DRARILIA.BackupManagerCore
{
    class DirectoryHelper
    {
        /// <summary>
        /// Get all the file path for the given directory path.
        /// </summary>
        /// <param name="path">Directory path to search.</param>
        /// <param name="searchPattern">Search pattern to filter the files if null no filtering will be used.</param>
        /// <returns>String array of all files that matched the search.</returns>
        public static string[] GetFiles(string path, string searchPattern)
        {
            // Check path and search pattern
            if (!string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(searchPattern))
            {
                // Make sure that the search pattern is not ending with a "|" (creates empty search string)
                if (searchPattern.EndsWith("|"))
                {
                    // Only one trailing bar is dropped: "*.zip|*.pie|", the shape the params
                    // overload always produces, becomes "*.zip|*.pie".
                    searchPattern = searchPattern.Substring(0, searchPattern.Length - 1);
                }

                // Concat names search strings
                if (searchPattern.Contains("|"))
                {
                    string[] search = searchPattern.Split('|');
                    List<string> result = new List<string>();
                    string[] matches;
                    for (int i = 0; i < search.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(search[i]))
                        {
                            matches = Directory.GetFiles(path, search[i]);
                        }
                        else
                        {
                            // An empty piece, as in "*.zip||*.pie", ends the search and returns
                            // every file in the directory, discarding matches from earlier
                            // patterns.
                            return Directory.GetFiles(path);
                        }
                        for (int j = 0; j < matches.Length; j++)
                        {
                            // A file matching several patterns is added once, and the list keeps
                            // the order of first match, pattern by pattern.
                            if (!result.Contains(matches[j]))
                            {
                                result.Add(matches[j]);
                            }
                        }
                    }

                    return result.ToArray();
                }
                else
                {
                    // Directory.GetFiles throws if the directory does not exist, so callers that
                    // may see a missing folder check first, as GetFilesAsSystemInfo does.
                    return Directory.GetFiles(path, searchPattern);
                }
            }
            // A null or empty path or pattern yields an empty array rather than every file.
            return new string[0];
        }

        /// <summary>
        /// Get all the file path for the given directory path.
        /// </summary>
        /// <param name="path">Directory path to search.</param>
        /// <param name="searchPattern">Search pattern to filter the files if null no filtering will be used.</param>
        /// <returns>String array of all files that matched the search.</returns>
        public static string[] GetFiles(string path, params string[] searchPattern)
        {
            if (searchPattern != null)
            {
                string search = string.Empty;
                for (int i = 0; i < searchPattern.Length; i++)
                {
                    if (!string.IsNullOrEmpty(searchPattern[i]))
                    {
                        // Each non-empty pattern is followed by a bar, so ("*.zip", "", "*.pie")
                        // becomes "*.zip|*.pie|"; if every pattern is empty the string stays empty
                        // and the result is an empty array.
                        search += searchPattern[i] + '|';
                    }
                }
                // With a string second argument this call binds to the single-string overload
                // above, not back to this one.
                return GetFiles(path, search);
            }
            return new string[0];
        }

        /// <summary>
        /// Get all the file path (returned as <see cref="FileSystemInfo"/>) for the given directory path.
        /// </summary>
        /// <param name="path">Directory path to search.</param>
        /// <param name="searchPattern">Search pattern to filter the files; if null or empty the .zip and .pie files are found.</param>
        /// <returns><see cref="List<FileSystemInfo>">List</see> of all files that matched the search.</returns>
        public static List<FileSystemInfo> GetFilesAsSystemInfo(string path, string searchPattern)
        {
            List<FileSystemInfo> result = new List<FileSystemInfo>();

            // Checking first keeps Directory.GetFiles from throwing when a dated folder has been
            // removed; a missing folder gives an empty list.
            if (Directory.Exists(path))
            {
                // Without a pattern get only defaults..
                var files = GetFiles(path, string.IsNullOrEmpty(searchPattern) ? "*.zip|*.pie" : searchPattern);

                if (files != null && files.Length > 0)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        // Every match is a file, so each is wrapped as FileInfo.
                        result.Add(new FileInfo(files[i]));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get all the file path (returned as <see cref="FileSystemInfo"/>) for the given directory path.
        /// </summary>
        /// <param name="path">Directory path to search.</param>
        /// <param name="searchPattern">Search pattern to filter the files if null no filtering will be used.</param>
        /// <returns><see cref="List<FileSystemInfo>">List</see> of all files that matched the search.</returns>
        public static List<FileSystemInfo> GetFilesAsSystemInfo(string path, params string[] searchPattern)
        {
            if (searchPattern != null)
            {
                string search = string.Empty;
                for (int i = 0; i < searchPattern.Length; i++)
                {
                    if (!string.IsNullOrEmpty(searchPattern[i]))
                    {
                        search += searchPattern[i] + '|';
                    }
                }
                // Joins the patterns as the params GetFiles does and binds to the two-string
                // overload above; a null array gives an empty list.
                return GetFilesAsSystemInfo(path, search);
            }
            return new List<FileSystemInfo>();
        }
    }
}
