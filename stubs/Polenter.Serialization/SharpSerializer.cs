/*
 * Stand-in for Polenter.Serialization (SharpSerializer), which NuGet does not serve here. It holds only
 * what Sierra's StorageFormater calls: it writes an object's public read/write properties as XML under
 * the object's type name and reads them back into a new object of that type.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Polenter.Serialization
{
    /// <summary>
    /// How SharpSerializer writes type names and values.
    /// </summary>
    public class SharpSerializerXmlSettings
    {
        /// <summary>
        /// Writes the assembly version into the type name.
        /// </summary>
        public bool IncludeAssemblyVersionInTypeName { get; set; }

        /// <summary>
        /// Writes the assembly's public key token into the type name.
        /// </summary>
        public bool IncludePublicKeyTokenInTypeName { get; set; }

        /// <summary>
        /// Culture that values are written and read in.
        /// </summary>
        public CultureInfo Culture { get; set; }
    }

    /// <summary>
    /// Serializes the public read/write properties of an object to XML and back.
    /// </summary>
    public class SharpSerializer
    {
        private readonly SharpSerializerXmlSettings settings;

        /// <summary>
        /// Creates a serializer with the given settings.
        /// </summary>
        public SharpSerializer(SharpSerializerXmlSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Writes the object's type and the values of its public read/write properties to the stream.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            XElement root = new XElement("Object", new XAttribute("type", GetTypeName(obj.GetType())));
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    object value = property.GetValue(obj, null);
                    if (value != null)
                    {
                        string text = TypeDescriptor.GetConverter(property.PropertyType).ConvertToString(null, settings.Culture, value);
                        root.Add(new XElement("Simple", new XAttribute("name", property.Name), new XAttribute("value", text)));
                    }
                }
            }
            new XDocument(root).Save(stream);
        }

        /// <summary>
        /// Reads an object written by <see cref="Serialize"/> back into a new object of its type.
        /// </summary>
        public object Deserialize(Stream stream)
        {
            XElement root = XDocument.Load(stream).Root;
            Type type = Type.GetType((string)root.Attribute("type"), true);
            object obj = Activator.CreateInstance(type);
            foreach (XElement element in root.Elements("Simple"))
            {
                PropertyInfo property = type.GetProperty((string)element.Attribute("name"));
                if (property != null && property.CanWrite)
                {
                    object value = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromString(null, settings.Culture, (string)element.Attribute("value"));
                    property.SetValue(obj, value, null);
                }
            }
            return obj;
        }

        private string GetTypeName(Type type)
        {
            AssemblyName assembly = type.Assembly.GetName();
            string name = type.FullName + ", " + assembly.Name;
            if (settings.IncludeAssemblyVersionInTypeName)
            {
                name += ", Version=" + assembly.Version;
            }
            if (settings.IncludePublicKeyTokenInTypeName)
            {
                byte[] token = assembly.GetPublicKeyToken();
                name += ", PublicKeyToken=" + (token == null || token.Length == 0 ? "null" : BitConverter.ToString(token).Replace("-", string.Empty).ToLowerInvariant());
            }
            return name;
        }
    }
}
