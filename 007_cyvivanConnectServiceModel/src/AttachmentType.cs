/*
 * Data contract enum of attachment kinds; each member carries EnumMember, so its name is the
 * serialized value and renaming changes the wire format.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public enum AttachmentType {
        /// <summary>
        /// The @ prefix lets the keyword file serve as an identifier; the name stays file.
        /// </summary>
        [EnumMember]
        @file,
        [EnumMember]
        html2pdf,
        [EnumMember]
        ll2pdf_ctx,
        [EnumMember]
        ll2pdf_list,
        [EnumMember]
        course_mail_file,
        [EnumMember]
        ll2print_ctx,
        [EnumMember]
        ll2print_list,
        [EnumMember]
        merge_pdf_files,
        [EnumMember]
        ll2excel_ctx,
        [EnumMember]
        ll2excel_list,
        [EnumMember]
        Report
    }
}
