/*
 * Declares three memberless XML-serializable types, PersData, PersData2 and GsData, all in the
 * SSOExternInfoSystem XML namespace, so serializing one writes an element with no children.
 */
namespace cyvivan.Connect.ServiceInterface.SolriliaInfo
{
    // Data types of the SsoInfoSoap service contract.

    [System.Xml.Serialization.XmlType(Namespace = "http://www.sso-info.example/SSOExternInfoSystem")]
    public class PersData { }

    [System.Xml.Serialization.XmlType(Namespace = "http://www.sso-info.example/SSOExternInfoSystem")]
    public class PersData2 { }

    [System.Xml.Serialization.XmlType(Namespace = "http://www.sso-info.example/SSOExternInfoSystem")]
    public class GsData { }
}
