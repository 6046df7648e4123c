/*
 * Describes one email attachment as a data contract: where its content comes from (a path, or a
 * report id with filter data), how its file is named and typed, its page size and PDF
 * manipulations, and whether it is embedded inline. The DataMember orders 0 to 15 fix the
 * serialized member sequence, so a new member takes the next free number.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// AttachmentTemplate
    /// </summary>
    [DataContract]
    public class AttachmentTemplate
    {
        [DataMember(Order = 0)]
        public AttachmentType Type { get; set; }

        [DataMember(Order = 1)]
        public string Path { get; set; }

        [DataMember(Order = 2)]
        public string FileNameTemplate { get; set; }

        [DataMember(Order = 3)]
        public string MediaType { get; set; }

        [DataMember(Order = 4)]
        public AttachmentScope Scope { get; set; }


        [DataMember(Order = 5)]
        public string Ignore { get; set; }

        [DataMember(Order = 6)] 
        public List<PdfManipulation> PdfManipulations { get; set; }
        
        [DataMember(Order = 7)]
        public int PageWidth { get; set; }

        [DataMember(Order = 8)]
        public int PageHeight { get; set; }

        [DataMember(Order = 9)]
        public string CopyTo { get; set; }

        [DataMember(Order = 10)]
        public string ReportId { get; set; }

        [DataMember(Order = 11)]
        public bool ReportThrowErrorOnNoDataFound { get; set; }

        [DataMember(Order = 12)]
        public string ReportName { get; set; }

        [DataMember(Order = 13)]
        public bool Inline { get; set; }

        [DataMember(Order = 14)] public string InlineContentId { get; set; }

        [DataMember(Order = 15)] public List<InternalReportFilter> DynamicReportData { get; set; }

        /// <summary>
        /// Builds a new template with all sixteen contract members copied one to one. Strings,
        /// enums, ints and bools end up independent. PdfManipulations and DynamicReportData are
        /// assigned by reference, so adding to or clearing either list on the clone also changes
        /// the original. A member added to the class stays at its default in the clone unless it is
        /// added here too.
        /// </summary>
        public AttachmentTemplate Clone()
        {
            return new AttachmentTemplate()
            {
                Type = Type,
                Path = Path,
                FileNameTemplate = FileNameTemplate,
                MediaType = MediaType,
                Scope = Scope,
                Ignore = Ignore,
                Inline = Inline,
                InlineContentId = InlineContentId,
                PdfManipulations = PdfManipulations,
                PageHeight = PageHeight,
                PageWidth = PageWidth,
                CopyTo = CopyTo,
                ReportId = ReportId,
                ReportThrowErrorOnNoDataFound = ReportThrowErrorOnNoDataFound,
                ReportName = ReportName,
                DynamicReportData = DynamicReportData
            };
        }
    }
}
