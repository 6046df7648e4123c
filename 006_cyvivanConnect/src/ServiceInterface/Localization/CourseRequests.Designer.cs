namespace cyvivan.Connect.ServiceInterface.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class CourseRequests {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CourseRequests() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("cyvivan.Connect.ServiceInterface.Localization.CourseRequests", typeof(CourseRequests).Assembly);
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

        public static string CourseRequestCreatedBody {
            get {
                return ResourceManager.GetString("CourseRequestCreatedBody", resourceCulture);
            }
        }

        public static string CourseRequestCreatedHeader {
            get {
                return ResourceManager.GetString("CourseRequestCreatedHeader", resourceCulture);
            }
        }

        public static string CourseRequestProcessedBody {
            get {
                return ResourceManager.GetString("CourseRequestProcessedBody", resourceCulture);
            }
        }

        public static string CourseRequestProcessedHeader {
            get {
                return ResourceManager.GetString("CourseRequestProcessedHeader", resourceCulture);
            }
        }

        public static string LecturerApplicationBody {
            get {
                return ResourceManager.GetString("LecturerApplicationBody", resourceCulture);
            }
        }

        public static string LecturerApplicationHeader {
            get {
                return ResourceManager.GetString("LecturerApplicationHeader", resourceCulture);
            }
        }

        public static string PositionFilled {
            get {
                return ResourceManager.GetString("PositionFilled", resourceCulture);
            }
        }
    }
}
