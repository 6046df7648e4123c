/*
 * Holds the editable settings tree behind a property grid and masks passwords inside connection
 * strings shown in it. AnnotatedSettings groups typed option objects, whose attributes set the
 * grid's category, help text and whether a group unfolds into its own fields. Its Encrypt and
 * Decrypt pass the call on to the six groups that support it, skipping any group that is null.
 * PasswordConverter swaps a connection string's password for a placeholder on display and puts it
 * back on edit, keeping the real value in one static field on Main.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using ServiceStack;
using ServiceStack.Text;
using cyvivan.Connect.Configuration.AnnotatedOptions;
using cyvivan.Connect.ServiceModel;


#pragma warning disable 1591
namespace cyvivan.Connect.Configuration
{
    /// <summary>
    /// Each option group is a separate nullable object; a group left null is shown empty and
    /// skipped by Encrypt and Decrypt.
    /// </summary>
    public class AnnotatedSettings
    {
        /// <summary>
        /// ExpandableObjectConverter makes the grid show the group as a node whose own properties
        /// can be edited in place.
        /// </summary>
        [Category("Allgemein")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedGlobalOptions GlobalOptions { get; set; }

        [Category("Kommunikation")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedRabbitMqConfig RabbitMqConfig { get; set; }

        [Category("Kommunikation")]
        [Description("SMTP-Zugangsdaten für normalen E-Mail-Versand.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedSmtpConfig SmtpConfig { get; set; }

        [Category("Kommunikation")]
        [Description("SMTP-Zugangsdaten für Massenversand.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedSmtpConfig BulkSmtpConfig { get; set; }

        [Category("Allgemein")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedTargetSystemConfig TargetSystemOptions { get; set; }

        [Category("Allgemein")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedBookingOptions BookingOptions { get; set; }


        [Category("Allgemein")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedSearchOptionsConfig SearchOptions { get; set; }

        [Category("Allgemein")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedMandateOptions MandateOptions { get; set; }

        [Category("Kommunikation")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedExportOptions ExportOptions { get; set; }

        [Category("Allgemein")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedNotificationOptions NotificationOptions { get; set; }
        
        /// <summary>
        /// Browsable(false) hides this group from the grid, but Encrypt and Decrypt still process
        /// it, so its values keep the same form as the visible groups.
        /// </summary>
        [Category("Allgemein")]
        [Browsable(false)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedPop3LegacyImportOrderOptions Pop3LegacyImportOrderOptions { get; set; }

        [Category("Allgemein")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedTestOptions TestOptions { get; set; }

        [Category("Allgemein")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedUserAccountOptions UserAccountOptions { get; set; }

        [Category("Allgemein")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedCourseRequestOptions CourseRequestOptions { get; set; }

        [Category("Allgemein")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedLecturerAccountOptions LecturerAccountOptions { get; set; }

        [Category("Allgemein")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedActionUrls ActionUrls { get; set; }

        [Category("Allgemein")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedQrCodeOptions QrCodeOptions { get; set; }

        [Category("Allgemein")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AnnotatedAuditOptions AuditOptions { get; set; }

        [Category("Kommunikation")]
        [Description("Soll Verbindung zu MQ-Server aktiviert werden?")]
        public bool EnableMQ { get; set; }

        [Category("Kommunikation")]
        [Description("URL für lokales Web-Interface.")]
        public String ListenToPort { get; set; }

        /// <summary>
        /// Only SmtpConfig, BulkSmtpConfig, Pop3LegacyImportOrderOptions, ExportOptions,
        /// RabbitMqConfig and TargetSystemOptions are handled; any group given protected values
        /// later must be added here and in Decrypt alike.
        /// </summary>
        public void Encrypt()
        {
            if (SmtpConfig != null) SmtpConfig.Encrypt();
            if (BulkSmtpConfig != null) BulkSmtpConfig.Encrypt();
            if (Pop3LegacyImportOrderOptions != null) Pop3LegacyImportOrderOptions.Encrypt();
            if (ExportOptions != null) ExportOptions.Encrypt();
            if (RabbitMqConfig != null) RabbitMqConfig.Encrypt();
            if (TargetSystemOptions != null) TargetSystemOptions.Encrypt();
        }

        /// <summary>
        /// Mirrors Encrypt group for group, so a settings object that is encrypted and then
        /// decrypted gets back the same groups.
        /// </summary>
        public void Decrypt()
        {
            if (SmtpConfig != null) SmtpConfig.Decrypt();
            if (BulkSmtpConfig != null) BulkSmtpConfig.Decrypt();
            if (Pop3LegacyImportOrderOptions != null) Pop3LegacyImportOrderOptions.Decrypt();
            if (ExportOptions != null) ExportOptions.Decrypt();
            if (RabbitMqConfig != null) RabbitMqConfig.Decrypt();
            if (TargetSystemOptions != null) TargetSystemOptions.Decrypt();
        }
    }

    /// <summary>
    /// Shows connection strings with the password value replaced by "[hidden]" and restores it when
    /// the edited text comes back. The real password is kept in the shared Main.HiddenPassword, so
    /// only one masked value can be kept at a time.
    /// </summary>
    class PasswordConverter : TypeConverter
    {
        public PasswordConverter() { }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only strings are handled here; other source types fall back to the base converter.
            return (sourceType == typeof(string) || base.CanConvertFrom(context, sourceType));
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                var val = Convert.ToString(value);
                // The match is case-sensitive; text without "Password=" comes back unchanged and
                // leaves Main.HiddenPassword as it was.
                int pwPosOld = val.IndexOf("Password=");
                if (pwPosOld < 0) return val;
                int pwPosOldEnd = val.IndexOf(";", pwPosOld);
                // A password at the end of the string has no closing ';', so the end of the text
                // is used instead.
                if (pwPosOldEnd < 0) pwPosOldEnd = val.Length;

                // An unchanged placeholder means the user kept the password, so every "[hidden]"
                // is replaced with the stored value.
                if (val.Contains("[hidden]"))
                {
                    val = val.Replace("[hidden]", Main.HiddenPassword);
                }
                else
                {
                    // The user typed a new password; 9 is the length of "Password=", so this takes
                    // the text between it and the next ';' and stores it for the next round trip.
                    Main.HiddenPassword = val.Substring(pwPosOld + 9, pwPosOldEnd - (pwPosOld + 9));
                }


                return val;
            }
            return base.ConvertFrom(context, culture, value);

        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null) throw new ArgumentNullException("destinationType");
            if (destinationType == typeof(string))
            {
                try
                {
                    var val = Convert.ToString(value);
                    int pwPosOld = val.IndexOf("Password=");
                    if (pwPosOld < 0) return val;
                    int pwPosOldEnd = val.IndexOf(";", pwPosOld);
                    if (pwPosOldEnd < 0) pwPosOldEnd = val.Length;

                    // Example: "Server=s;Password=abc;User=u" stores "abc" and displays
                    // "Server=s;Password=[hidden];User=u"; since the field is shared, showing
                    // another masked string overwrites it.
                    Main.HiddenPassword = val.Substring(pwPosOld + 9, pwPosOldEnd - (pwPosOld + 9));
                    return val.Substring(0, pwPosOld + 9) + "[hidden]" + val.Substring(pwPosOldEnd);
                }
                catch
                {
                    // Any failure while masking shows an empty string rather than letting the
                    // exception reach the grid.
                    return "";
                }

            }
            else
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}
#pragma warning restore 1591
