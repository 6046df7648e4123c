namespace cyvivan.Connect.Configuration.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Localization_Settings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Localization_Settings() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("cyvivan.Connect.Configuration.Localization.Localization_Settings", typeof(Localization_Settings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AuditOptionsLabel {
            get {
                return ResourceManager.GetString("AuditOptionsLabel", resourceCulture);
            }
        }

        public static string BookingOptionsLabel {
            get {
                return ResourceManager.GetString("BookingOptionsLabel", resourceCulture);
            }
        }

        public static string ExportOptionsLabel {
            get {
                return ResourceManager.GetString("ExportOptionsLabel", resourceCulture);
            }
        }

        public static string GlobalOptionsLabel {
            get {
                return ResourceManager.GetString("GlobalOptionsLabel", resourceCulture);
            }
        }

        public static string LecturerAccountOptionsLabel {
            get {
                return ResourceManager.GetString("LecturerAccountOptionsLabel", resourceCulture);
            }
        }

        public static string MandateOptionsLabel {
            get {
                return ResourceManager.GetString("MandateOptionsLabel", resourceCulture);
            }
        }

        public static string NotificationOptionsLabel {
            get {
                return ResourceManager.GetString("NotificationOptionsLabel", resourceCulture);
            }
        }

        public static string Pop3LegacyImportOrderOptionsLabel {
            get {
                return ResourceManager.GetString("Pop3LegacyImportOrderOptionsLabel", resourceCulture);
            }
        }

        public static string QrCodeOptionsLabel {
            get {
                return ResourceManager.GetString("QrCodeOptionsLabel", resourceCulture);
            }
        }

        public static string RabbitMqConfigLabel {
            get {
                return ResourceManager.GetString("RabbitMqConfigLabel", resourceCulture);
            }
        }

        public static string SearchOptionsConfigLabel {
            get {
                return ResourceManager.GetString("SearchOptionsConfigLabel", resourceCulture);
            }
        }

        public static string SmtpConfigLabel {
            get {
                return ResourceManager.GetString("SmtpConfigLabel", resourceCulture);
            }
        }

        public static string TargetSystemConfigLabel {
            get {
                return ResourceManager.GetString("TargetSystemConfigLabel", resourceCulture);
            }
        }

        public static string TestOptionsLabel {
            get {
                return ResourceManager.GetString("TestOptionsLabel", resourceCulture);
            }
        }

        public static string UserAccountOptionsLabel {
            get {
                return ResourceManager.GetString("UserAccountOptionsLabel", resourceCulture);
            }
        }
    }
}
