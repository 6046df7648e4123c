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

        public static string GetAttribute(this XElement element, string name) => element?.Attribute(name)?.Value;
    }
}
