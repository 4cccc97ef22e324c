/*
 * Holds the program's settings in one shared SettingsData instance, reached through static
 * pass-through properties, and persists that instance to a .dat file beside the executing
 * assembly. Load reads the file, decrypts it with AesHelper using the class's fixed password, salt
 * and iteration count, deserializes it with DataContractSerializer and replaces the shared
 * instance. Save runs the same steps in reverse. Both need a non-null logger and report failure by
 * returning false instead of throwing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using DRARILIA.HelperLib;
using DRARILIA.CryptoLibrary;

namespace DRARILIA.BackupManagerCore.Configuration
{
    /// <summary>
    /// Settings
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Load and Save both pass these three values to AesHelper, so changing any of them makes
        /// files written earlier unreadable.
        /// </summary>
        private static readonly string filePassword = "PASSWORD_PLACEHOLDER";
        private static readonly string fileSalt = "SALT_PLACEHOLDER";
        private static readonly int fileIterations = 3;
        /// <summary>
        /// A new SettingsData leaves its lists null, so Files and the cached lists stay null until
        /// Load succeeds or a caller assigns them.
        /// </summary>
        private static SettingsData settings = new SettingsData();
        /// <summary>
        /// The file name is the domain's friendly name plus ".dat", so a FriendlyName of "Tool.exe"
        /// gives "Tool.exe.dat". This is a public field, so reassigning it before Load or Save
        /// redirects both.
        /// </summary>
        public static string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), AppDomain.CurrentDomain.FriendlyName + ".dat");

        #region Properties

        /// <summary>
        /// Each property reads or writes the shared instance directly, so changes reach the file
        /// only on the next Save, and a successful Load discards unsaved changes.
        /// </summary>
        public static bool UseEncryption
        {
            get { return settings.UseEncryption; }
            set { settings.UseEncryption = value; }
        }

        public static string Password
        {
            get { return settings.Password; }
            set { settings.Password = value; }
        }

        public static string Salt
        {
            get { return settings.Salt; }
            set { settings.Salt = value; }
        }

        public static int Iterations
        {
            get { return settings.Iterations; }
            set { settings.Iterations = value; }
        }

        public static string Destination
        {
            get { return settings.Destination; }
            set { settings.Destination = value; }
        }

        /// <summary>
        /// The getter hands out the live list, so callers who add items change what Save writes
        /// without calling the setter.
        /// </summary>
        public static List<string> Files
        {
            get { return settings.Files; }
            set { settings.Files = value; }
        }

        public static List<string> CachedBackup
        {
            get { return settings.CachedBackup; }
            set { settings.CachedBackup = value; }
        }

        public static List<string> CachedRestore
        {
            get { return settings.CachedRestore; }
            set { settings.CachedRestore = value; }
        }

        #endregion Properties
        /// <summary>
        /// Load settings
        /// </summary>
        /// <param name="logger">logger</param>
        public static bool Load(ILogger logger)
        {
            // Without a logger nothing is read and the current settings stay as they are.
            if (logger == null)
            {
                System.Diagnostics.Trace.WriteLine("logger unavailable @DRARILIA.BackupManager.Configuration.Settings.Load()");
                return false;
            }

            // A missing file leaves the in-memory settings untouched, so callers keep defaults or
            // whatever they had set.
            if (!File.Exists(path))
            {
                logger.AddToLog(LogLevel.Error, string.Format("Settings file '{0}' does not exist!", path));
                return false;
            }

            try
            {
                AesHelper h = new AesHelper();
                byte[] data = File.ReadAllBytes(path);
                // The whole file is decrypted as one buffer. The assignment happens only after
                // decryption and deserialization both succeed, so a failure in either keeps the
                // previous instance.
                settings = (SettingsData)ByteArrayToClass(h.Decrypt(data, data.Length, filePassword, fileSalt, fileIterations));

                // Deserialization can leave the lists null. They are replaced with empty lists so
                // callers can iterate them without null checks; the string members are left as
                // read.
                if (settings.CachedBackup == null)
                {
                    settings.CachedBackup = new List<string>();
                }

                if (settings.CachedRestore == null)
                {
                    settings.CachedRestore = new List<string>();
                }

                if (settings.Files == null)
                {
                    settings.Files = new List<string>();
                }

                return true;
            }
            catch (Exception err)
            {
                // Any exception from reading, decrypting or deserializing ends up here and makes
                // Load return false.
                logger.AddToLog(LogLevel.Error, "Unable to open stream. " + err.ToString());
            }

            return false;
        }

        /// <summary>
        /// Save settings
        /// </summary>
        /// <param name="logger">logger</param>
        public static bool Save(ILogger logger)
        {
            if (logger == null)
            {
                System.Diagnostics.Trace.WriteLine("logger unavailable @DRARILIA.BackupManager.Configuration.Settings.Save()");
                return false;
            }

            try
            {
                AesHelper h = new AesHelper();
                byte[] data = ToByteArray(settings);
                // The file is only overwritten after serialization and encryption succeed, so a
                // failure in either leaves the existing file intact.
                File.WriteAllBytes(path, h.Encrypt(data, data.Length, filePassword, fileSalt, fileIterations));
                return true;
            }
            catch (Exception err)
            {
                logger.AddToLog(LogLevel.Error, "Unable to save stream. " + err.ToString());
            }

            return false;
        }

        /// <summary>
        /// Convert object to byte array using data contract serializer
        /// </summary>
        /// <param name="source">source object</param>
        /// <returns>byte array</returns>
        private static byte[] ToByteArray(object source)
        {
            // The serializer is built for SettingsData, the same type ByteArrayToClass reads back.
            DataContractSerializer f = new DataContractSerializer(typeof(SettingsData));
            using (MemoryStream s = new MemoryStream())
            {
                f.WriteObject(s, source);
                return s.ToArray();
            }
        }

        /// <summary>
        /// Convert byte data to object using data contract serializer
        /// </summary>
        /// <param name="source">source</param>
        private static object ByteArrayToClass(byte[] source)
        {
            DataContractSerializer f = new DataContractSerializer(typeof(SettingsData));
            using (MemoryStream s = new MemoryStream(source))
            {
                return f.ReadObject(s);
            }
        }
    }// Settings

    /// <summary>
    /// Because SettingsData has no data contract attributes, DataContractSerializer falls back to
    /// its fields, here the auto-property backing fields. Renaming a property therefore changes the
    /// stored names and stops existing files from loading that value.
    /// </summary>
    [Serializable]
    internal class SettingsData
    {
        public bool UseEncryption
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        public string Salt
        {
            get;
            set;
        }

        public int Iterations
        {
            get;
            set;
        }

        public string Destination
        {
            get;
            set;
        }

        /// <summary>
        /// List with files and folders to be backed up
        /// </summary>
        public List<string> Files
        {
            get;
            set;
        }

        public List<string> CachedBackup
        {
            get;
            set;
        }

        public List<string> CachedRestore
        {
            get;
            set;
        }
    }// SettingsData
}// Namespace
