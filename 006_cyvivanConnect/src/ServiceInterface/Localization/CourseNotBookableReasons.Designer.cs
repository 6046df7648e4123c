namespace cyvivan.Connect.ServiceInterface.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class CourseNotBookableReasons {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CourseNotBookableReasons() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("cyvivan.Connect.ServiceInterface.Localization.CourseNotBookableReasons", typeof(CourseNotBookableReasons).Assembly);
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

        public static string BookingDisabled {
            get {
                return ResourceManager.GetString("BookingDisabled", resourceCulture);
            }
        }

        public static string CourseAlreadyStarted {
            get {
                return ResourceManager.GetString("CourseAlreadyStarted", resourceCulture);
            }
        }

        public static string CourseCancelled {
            get {
                return ResourceManager.GetString("CourseCancelled", resourceCulture);
            }
        }

        public static string CourseCompleted {
            get {
                return ResourceManager.GetString("CourseCompleted", resourceCulture);
            }
        }

        public static string DeadlineExpired {
            get {
                return ResourceManager.GetString("DeadlineExpired", resourceCulture);
            }
        }

        public static string NoParticipantsAllowed {
            get {
                return ResourceManager.GetString("NoParticipantsAllowed", resourceCulture);
            }
        }

        public static string NotWaitingListForStartedCourses {
            get {
                return ResourceManager.GetString("NotWaitingListForStartedCourses", resourceCulture);
            }
        }

        public static string RegistrationNotOpenYet {
            get {
                return ResourceManager.GetString("RegistrationNotOpenYet", resourceCulture);
            }
        }

        public static string SoldOutNoWaitingList {
            get {
                return ResourceManager.GetString("SoldOutNoWaitingList", resourceCulture);
            }
        }

        public static string SubmodulesNotAvailable {
            get {
                return ResourceManager.GetString("SubmodulesNotAvailable", resourceCulture);
            }
        }
    }
}
