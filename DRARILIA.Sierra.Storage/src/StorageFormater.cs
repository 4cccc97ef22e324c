/*
 * Writes objects to files under a Location and reads them back in the format chosen by
 * StorageType. Xml uses XmlSerializer, and SharpSerializer uses the Polenter serializer with XML
 * settings. Text uses reflection to produce "Name: value" lines. Both directions resolve the file
 * through File.Prepare, so File.Initialize must run first. A file round-trips only when it is read
 * with the same StorageType and type it was written with.
 */
using Polenter.Serialization;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace DRARILIA.Sierra.Storage
{
    public class StorageFormater
    {
        public void Write(Type objectType, object obj, Location location, string filePath, StorageType storageType)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");

            // Prepare creates only the location's base directory, so any subfolder named in
            // filePath must already exist.
            string target = File.Prepare(location, filePath);

            switch (storageType)
            {
                case StorageType.Xml:
                    // The StreamWriter creates or overwrites the file, and the serializer writes
                    // to its BaseStream directly; disposing the writer closes the file.
                    using (StreamWriter streamWriter = new StreamWriter(target))
                    {
                        var xmlSerializer = new XmlSerializer(objectType);
                        xmlSerializer.Serialize(streamWriter.BaseStream, obj);
                    }
                    break;
                case StorageType.Text:
                    var lines = WriteText(obj, objectType);
                    // This goes through File.WriteAllLines, which resolves the same path through
                    // Prepare again.
                    File.WriteAllLines(location, filePath, lines);
                    break;
                case StorageType.SharpSerializer:
                    // File.Create truncates an existing file, so a shorter new payload leaves no
                    // old bytes behind.
                    using (FileStream stream = System.IO.File.Create(target))
                    {
                        var settings = new SharpSerializerXmlSettings();
                        // Type names are written without assembly version and public key token,
                        // and numbers use the invariant culture; Read must use the same settings
                        // to parse them back.
                        settings.IncludeAssemblyVersionInTypeName = false;
                        settings.IncludePublicKeyTokenInTypeName = false;
                        settings.Culture = CultureInfo.InvariantCulture;

                        var sharpSerializer = new SharpSerializer(settings);
                        sharpSerializer.Serialize(obj, stream);
                    }
                    break;
                default:
                    // Only values outside the three declared StorageType members, reached by
                    // casting, end here.
                    throw new NotImplementedException(string.Format("Exporter not implemented for type '{0}'", storageType));
            }
        }

        public object Read(Type objectType, Location location, string filePath, StorageType storageType)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");

            object obj;
            string target = File.Prepare(location, filePath);

            switch (storageType)
            {
                case StorageType.Xml:
                    // Opening a missing file throws FileNotFoundException.
                    using (StreamReader reader = new StreamReader(target))
                    {
                        var xmlSerializer = new XmlSerializer(objectType);
                        obj = xmlSerializer.Deserialize(reader.BaseStream);
                    }
                    break;
                case StorageType.Text:
                    var content = File.ReadAllLines(location, filePath);
                    obj = ReadText(content, objectType);
                    break;
                case StorageType.SharpSerializer:
                    // FileMode.Open requires the file to exist.
                    using (FileStream stream = System.IO.File.Open(target, FileMode.Open))
                    {
                        var settings = new SharpSerializerXmlSettings();
                        settings.IncludeAssemblyVersionInTypeName = false;
                        settings.IncludePublicKeyTokenInTypeName = false;
                        settings.Culture = CultureInfo.InvariantCulture;

                        var sharpSerializer = new SharpSerializer(settings);
                        // objectType is not consulted in this branch; the result's type comes from
                        // the type names stored in the file.
                        obj = sharpSerializer.Deserialize(stream);
                    }
                    break;
                default:
                    throw new NotImplementedException(string.Format("Importer not implemented for type '{0}'", storageType));
            }

            return obj;
        }


        #region Text

        /// <summary>
        /// Builds an instance through the type's parameterless constructor and fills it from "Name:
        /// value" lines. Lines that are empty or contain no colon are skipped. When a key appears
        /// twice, the later line wins.
        /// </summary>
        private static object ReadText(string[] content, Type type)
        {
            if (content == null) return null;

            object obj = Activator.CreateInstance(type);
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (string line in content)
            {
                if (string.IsNullOrEmpty(line)) continue;
                if (!line.Contains(":")) continue;

                string[] pair = new string[2];
                int index = line.IndexOf(':');
                pair[0] = line.Substring(0, index);
                pair[1] = line.Substring(index + 1);

                // Only one leading space is removed, mirroring the "{0}: {1}" format in WriteText,
                // so further spaces stay part of the value.
                if (pair[1].StartsWith(" "))
                {
                    pair[1] = pair[1].Substring(1);
                }

                // Name matching is exact and case-sensitive, and only properties with both a
                // public getter and a public setter qualify.
                PropertyInfo propertyInfo = (from p in properties
                                             where p.CanRead && p.CanWrite && p.GetGetMethod(false) != null && p.GetSetMethod(false) != null && p.Name.Equals(pair[0])
                                             select p).FirstOrDefault();

                // Keys with no matching property are ignored.
                if (propertyInfo == null) continue;

                object value;

                if (propertyInfo.PropertyType.IsEnum)
                {
                    // Enum names are matched case-insensitively.
                    value = Enum.Parse(propertyInfo.PropertyType, pair[1], true);
                }
                else
                {
                    // This suits IConvertible targets such as int, bool and string and uses the
                    // current culture, unlike the invariant culture of the SharpSerializer branch.
                    value = Convert.ChangeType(pair[1], propertyInfo.PropertyType);
                }

                propertyInfo.SetValue(obj, value, null);
            }

            return obj;
        }

        /// <summary>
        /// Emits one "Name: value" line per public read-write instance property. The value comes
        /// from string.Format, so null becomes an empty string and numbers follow the current
        /// culture.
        /// </summary>
        private static string[] WriteText(object obj, Type type)
        {
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            string[] pairs = (from p in properties
                              where p.CanRead && p.CanWrite && p.GetSetMethod(false) != null && p.GetGetMethod(false) != null
                              select string.Format("{0}: {1}", p.Name, p.GetValue(obj, null))).ToArray();
            return pairs;
        }

        #endregion
    }
}
