using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// One cached template: its cache key, the file behind it and whether that file is an
    /// embedded resource (a custom file in the program folder with the same key overrides it).
    /// </summary>
    public abstract class TemplateContainerBase
    {
        public string Key { get; set; }

        /// <summary>
        /// Path on disk: the custom file, or for a resource the place where a custom copy goes.
        /// </summary>
        public string Path { get; set; }

        public bool IsResourceFile { get; set; }
    }

    /// <summary>
    /// Cache entry for one SQL template file.
    /// </summary>
    public class SqlCommandContainer : TemplateContainerBase
    {
        public string RawContent { get; set; }

        public SqlCommand RawTemplate { get; set; }
    }

    /// <summary>
    /// Cache entry for one mail template file (.tmpl).
    /// </summary>
    public class EmailTemplateContainer : TemplateContainerBase
    {
        public string Culture { get; set; }

        public string RawContent { get; set; }

        public EmailTemplate RawTemplate { get; set; }
    }
}
