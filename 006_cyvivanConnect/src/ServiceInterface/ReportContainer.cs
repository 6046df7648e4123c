/*
 * Carries a mail template's text on top of the shared container fields.
 */
namespace cyvivan.Connect.ServiceInterface
{
    public class ReportContainer : TemplateContainerBase
    {
        #region PROPERTIES

        public string Content { get; set; }

        #endregion PROPERTIES
    }
}
