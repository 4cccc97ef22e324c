/*
 * Every method here resolves a Location plus a relative path through File.Prepare and then hands
 * the result to System.IO.Directory. File.Prepare throws until File.Initialize has been called,
 * and it creates the location's base directory if that directory is missing. GetFiles also accepts
 * several search patterns joined by '|' and merges their matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DRARILIA.Sierra.Storage
{
    public static class Directory
    {
        public static string[] GetFiles(Location location, string path, string searchPattern)
        {
            if (path == null) throw new ArgumentNullException("path");
            if (string.IsNullOrEmpty(searchPattern)) throw new ArgumentNullException("searchPattern");

            var target = File.Prepare(location, path);

            if (searchPattern.Contains("|"))
            {
                // A trailing '|' is removed so that "*.xml|" acts like "*.xml" and does not
                // produce an empty final segment.
                if (searchPattern.EndsWith("|")) searchPattern = searchPattern.Substring(0, searchPattern.Length - 1);

                var folders = searchPattern.Split(new char[] { '|' });
                var result = new List<string>();

                foreach (var search in folders)
                {
                    // An empty segment between pipes, as in "*.xml||*.txt", returns every file in
                    // the directory at once and discards matches already collected.
                    if (string.IsNullOrEmpty(search)) return System.IO.Directory.GetFiles(target);

                    var files = System.IO.Directory.GetFiles(target, search);
                    for (int i = 0; i < files.Length; i++)
                    {
                        // A file matched by several patterns is kept once, at the position of its
                        // first match; with "*.xml|a*", a.xml is listed once.
                        if (!result.Contains(files[i])) result.Add(files[i]);
                    }
                }

                return result.ToArray();
            }

            return System.IO.Directory.GetFiles(target, searchPattern);
        }

        public static bool Exists(Location location, string path)
        {
            var target = File.Prepare(location, path);
            return System.IO.Directory.Exists(target);
        }

        public static void CreateDirectory(Location location, string path)
        {
            var target = File.Prepare(location, path);
            if (!System.IO.Directory.Exists(target)) System.IO.Directory.CreateDirectory(target);
        }
    }
}
