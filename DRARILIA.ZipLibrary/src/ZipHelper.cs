using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using DRARILIA.HelperLib;

namespace DRARILIA.ZipLibrary
{
    /// <summary>
    /// Writes one zip archive per file or folder and extracts such archives back to where they came from.
    /// </summary>
    public static class ZipHelper
    {
        /// <summary>
        /// Event raised with messages for the user.
        /// </summary>
        public static event EventHandler<MessageOutputEventArgs> MessageOutput;

        /// <summary>
        /// Event raised while an archive is written; it reports 100 once when the archive is done.
        /// </summary>
        public static event EventHandler<ZipProgressEventArgs> SaveProgress;

        /// <summary>
        /// Event raised while an archive is extracted; it reports 100 once when the archive is done.
        /// </summary>
        public static event EventHandler<ZipProgressEventArgs> ExtractProgress;

        /// <summary>
        /// Creates "&lt;item name&gt;.zip" in <paramref name="outputDir"/> for each item: a folder's archive holds
        /// its tree under the folder's own name, a file's archive holds that file alone.
        /// </summary>
        /// <param name="logger">The <see cref="ILogger"/> to send log data to</param>
        /// <param name="items">Files and folders to archive</param>
        /// <param name="outputDir">Folder for the archives, created if it is missing</param>
        /// <param name="ignoreJunctions">Leave out folders that are junctions or symbolic links</param>
        /// <returns>False if an archive could not be written</returns>
        public static bool CreateArchives(ILogger logger, List<FileSystemInfo> items, string outputDir, bool ignoreJunctions)
        {
            bool success = true;
            for (int i = 0; i < items.Count; i++)
            {
                if (IsIgnoredJunction(items[i], ignoreJunctions))
                {
                    continue;
                }
                string archive = Path.Combine(outputDir, items[i].Name + ".zip");
                LogWrapper(LogLevel.Log, string.Format("Zipping '{0}'..", items[i].FullName));
                try
                {
                    List<KeyValuePair<string, FileInfo>> entries = new List<KeyValuePair<string, FileInfo>>();
                    if (items[i] is DirectoryInfo)
                    {
                        AddFolder((DirectoryInfo)items[i], items[i].Name + "/", entries, ignoreJunctions);
                    }
                    else
                    {
                        entries.Add(new KeyValuePair<string, FileInfo>(items[i].Name, (FileInfo)items[i]));
                    }

                    Directory.CreateDirectory(outputDir);
                    using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
                    {
                        for (int j = 0; j < entries.Count; j++)
                        {
                            ReportProgress(SaveProgress, j * 100 / entries.Count);
                            if (entries[j].Value == null)
                            {
                                zip.CreateEntry(entries[j].Key);
                            }
                            else
                            {
                                zip.CreateEntryFromFile(entries[j].Value.FullName, entries[j].Key);
                            }
                        }
                    }
                    ReportProgress(SaveProgress, 100);
                }
                catch (Exception ex)
                {
                    LogWrapper(LogLevel.Error, string.Format("Unable to write archive '{0}': {1}", archive, ex.Message));
                    logger.AddToLog(LogLevel.Error, ex.ToString());
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Extracts archive i to targets[i], overwriting what is there. A folder target is the folder that the
        /// archived folder stood in, a file target is the file itself.
        /// </summary>
        /// <param name="logger">The <see cref="ILogger"/> to send log data to</param>
        /// <param name="archives">Archives to extract; null ones are skipped</param>
        /// <param name="targets">Where each archive came from; null where that is unknown</param>
        /// <param name="askForUnknownTargets">Let the user pick a folder for an archive of unknown origin, else skip it</param>
        /// <returns>False if an archive could not be extracted</returns>
        public static bool Extract(ILogger logger, List<FileInfo> archives, List<FileSystemInfo> targets, bool askForUnknownTargets)
        {
            bool success = true;
            for (int i = 0; i < archives.Count; i++)
            {
                if (archives[i] == null)
                {
                    continue;
                }
                FileSystemInfo target = i < targets.Count ? targets[i] : null;
                if (target == null || !target.Exists)
                {
                    string folder = askForUnknownTargets ? AskForFolder(archives[i]) : null;
                    if (folder == null)
                    {
                        LogWrapper(LogLevel.Warning, string.Format("Origin of '{0}' is unknown. Skipping..", archives[i].Name));
                        continue;
                    }
                    target = new DirectoryInfo(folder);
                }
                LogWrapper(LogLevel.Log, string.Format("Extracting '{0}' to '{1}'..", archives[i].FullName, target.FullName));
                try
                {
                    using (ZipArchive zip = ZipFile.OpenRead(archives[i].FullName))
                    {
                        for (int j = 0; j < zip.Entries.Count; j++)
                        {
                            ReportProgress(ExtractProgress, j * 100 / zip.Entries.Count);
                            ZipArchiveEntry entry = zip.Entries[j];
                            string path = target is FileInfo ? target.FullName : Path.Combine(target.FullName, entry.FullName);
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            if (entry.Name.Length > 0)
                            {
                                entry.ExtractToFile(path, true);
                            }
                        }
                    }
                    ReportProgress(ExtractProgress, 100);
                }
                catch (Exception ex)
                {
                    LogWrapper(LogLevel.Error, string.Format("Unable to extract archive '{0}': {1}", archives[i].FullName, ex.Message));
                    logger.AddToLog(LogLevel.Error, ex.ToString());
                    success = false;
                }
            }
            return success;
        }

        private static void AddFolder(DirectoryInfo folder, string entryName, List<KeyValuePair<string, FileInfo>> entries, bool ignoreJunctions)
        {
            entries.Add(new KeyValuePair<string, FileInfo>(entryName, null));
            foreach (FileInfo file in folder.GetFiles())
            {
                entries.Add(new KeyValuePair<string, FileInfo>(entryName + file.Name, file));
            }
            foreach (DirectoryInfo subFolder in folder.GetDirectories())
            {
                if (!IsIgnoredJunction(subFolder, ignoreJunctions))
                {
                    AddFolder(subFolder, entryName + subFolder.Name + "/", entries, ignoreJunctions);
                }
            }
        }

        private static bool IsIgnoredJunction(FileSystemInfo item, bool ignoreJunctions)
        {
            if (ignoreJunctions && item is DirectoryInfo && (item.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
            {
                LogWrapper(LogLevel.Warning, string.Format("Skipping junction '{0}'.", item.FullName));
                return true;
            }
            return false;
        }

        private static string AskForFolder(FileInfo archive)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = string.Format("Origin of '{0}' is unknown. Select the folder to extract it to.", archive.Name);
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        private static void ReportProgress(EventHandler<ZipProgressEventArgs> handler, int percent)
        {
            if (handler != null)
            {
                handler(typeof(ZipHelper), new ZipProgressEventArgs() { Percent = percent });
            }
        }

        private static void LogWrapper(LogLevel logLevel, string message)
        {
            if (MessageOutput != null)
            {
                MessageOutput(typeof(ZipHelper), new MessageOutputEventArgs() { LogLevel = logLevel, Message = message });
            }
        }
    }
}
