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

        /// <summary>
        /// The object of an XML text (DataContractSerializer); with trim, leading and trailing
        /// white space and a byte order mark are removed first.
        /// </summary>
        public static T DeserializeObject<T>(this string xml, bool trim = false) =>
            (T)DeserializeObject(trim ? xml?.Trim('\uFEFF', ' ', '\t', '\r', '\n') : xml, typeof(T));

        public static string GetAttribute(this XElement element, string name) => element?.Attribute(name)?.Value;
    }
}
