using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>XML form of queued messages (DataContractSerializer, which reads CDATA sections too).</summary>
    public static class XmlExtensions
    {
        public static string SerializeToCdataXml<T>(this T obj) => obj.SerializeToCdataXml(typeof(T));

        public static string SerializeToCdataXml(this object obj, Type type)
        {
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                new DataContractSerializer(type).WriteObject(writer, obj);
            return sb.ToString();
        }

        public static object DeserializeObject(string xml, Type type)
        {
            if (string.IsNullOrEmpty(xml))
                return null;
            using (var reader = XmlReader.Create(new StringReader(xml)))
                return new DataContractSerializer(type).ReadObject(reader);
        }

        /// <summary>Writes the object's XML form to the file (report templates).</summary>
        public static void SerializeToCdataXmlFile<T>(this T obj, string path) => File.WriteAllText(path, obj.SerializeToCdataXml(typeof(T)), Encoding.UTF8);

        /// <summary>Reads an object from its XML form; an unreadable text throws when throwOnError is set, else gives the default.</summary>
        public static T DeserializeObject<T>(this string xml, bool throwOnError)
        {
            try
            {
                return (T)DeserializeObject(xml, typeof(T));
            }
            catch (Exception) when (!throwOnError)
            {
                return default(T);
            }
        }

        public static string GetAttribute(this XElement element, string name) => element?.Attribute(name)?.Value;
    }
}
