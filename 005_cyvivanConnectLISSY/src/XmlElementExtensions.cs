/*
 * Converts objects to XElement and back using XmlSerializer, going through an in-memory XDocument.
 */
using System.Xml.Linq;
using System.Xml.Serialization;

namespace cyvivan.Connect.LISSY
{
    /// <summary>Objects as XML elements and back (XmlSerializer, so the class's XmlRoot names the element).</summary>
    public static class XmlElementExtensions
    {
        public static XElement ToXElement<T>(this T obj)
        {
            var doc = new XDocument();
            using (var writer = doc.CreateWriter())
            {
                var namespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the default xsi and xsd
                // namespace declarations off the root element.
                namespaces.Add("", "");
                new XmlSerializer(typeof(T)).Serialize(writer, obj, namespaces);
            }
            // Root is read only after the using block, because disposing the writer completes the
            // document.
            return doc.Root;
        }

        public static T FromXElement<T>(this XElement element)
        {
            using (var reader = element.CreateReader())
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
