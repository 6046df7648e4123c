using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Request export of recently changed course data using ITEM_WEB_CHANGES-Table
    /// </summary>
    [DataContract]
    [Route("/diff/export")]
    [Route("/diff/export/{ToMqServer}/{MqPackageSize}/{ExportCategories}/{DropCategories}/{ExportCourses}/{DropCourses}/{ExportLecturers}/{DropLecturers}/{ExportVenues}/{DropVenues}")]
    [MqRequest(ChannelNames.CourseAdditional, oneWay: false, allowRetry: true, maxRetries: 5)]
    [Api(Description = "Request export of recently changed course data using ITEM_WEB_CHANGES-Table")]
    public class DiffExport : CourseExportRequestBase
    {
    }
}
