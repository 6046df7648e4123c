namespace cyvivan.Connect.ServiceInterface.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Mail {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Mail() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("cyvivan.Connect.ServiceInterface.Localization.Mail", typeof(Mail).Assembly);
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

        public static string CouldNotPostProcessMailBody {
            get {
                return ResourceManager.GetString("CouldNotPostProcessMailBody", resourceCulture);
            }
        }

        public static string CouldNotPostProcessMailHeader {
            get {
                return ResourceManager.GetString("CouldNotPostProcessMailHeader", resourceCulture);
            }
        }

        public static string CouldNotSaveMailBody {
            get {
                return ResourceManager.GetString("CouldNotSaveMailBody", resourceCulture);
            }
        }

        public static string CouldNotSaveMailHeader {
            get {
                return ResourceManager.GetString("CouldNotSaveMailHeader", resourceCulture);
            }
        }

        public static string CouldNotSendMailBody {
            get {
                return ResourceManager.GetString("CouldNotSendMailBody", resourceCulture);
            }
        }

        public static string CouldNotSendMailHeader {
            get {
                return ResourceManager.GetString("CouldNotSendMailHeader", resourceCulture);
            }
        }
    }
}
