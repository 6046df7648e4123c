/*
 * Course export request: the long route binds ten path segments, from ToMqServer through
 * DropVenues, to properties inherited from CourseExportRequestBase, so an export can be set up
 * entirely by URL.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request export of course data using variable @sql_kurs")]
    [Route("/full/export")]
    [Route("/full/export/{ToMqServer}/{MqPackageSize}/{ExportCategories}/{DropCategories}/{ExportCourses}/{DropCourses}/{ExportLecturers}/{DropLecturers}/{ExportVenues}/{DropVenues}")]
    [DataContract]
    [MqRequest("course", false, 60000)]
    public class FullExport : CourseExportRequestBase
    {
    }
}
