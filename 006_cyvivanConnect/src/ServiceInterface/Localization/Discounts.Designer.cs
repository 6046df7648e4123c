namespace cyvivan.Connect.ServiceInterface.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Discounts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Discounts() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("cyvivan.Connect.ServiceInterface.Localization.Discounts", typeof(Discounts).Assembly);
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

        public static string AppliedHeader {
            get {
                return ResourceManager.GetString("AppliedHeader", resourceCulture);
            }
        }

        public static string AppliedHeaderBody {
            get {
                return ResourceManager.GetString("AppliedHeaderBody", resourceCulture);
            }
        }

        public static string CompleteReductionBody {
            get {
                return ResourceManager.GetString("CompleteReductionBody", resourceCulture);
            }
        }

        public static string CompleteReductionHeader {
            get {
                return ResourceManager.GetString("CompleteReductionHeader", resourceCulture);
            }
        }

        public static string DisabledByCourseBody {
            get {
                return ResourceManager.GetString("DisabledByCourseBody", resourceCulture);
            }
        }

        public static string DisabledByCourseHeader {
            get {
                return ResourceManager.GetString("DisabledByCourseHeader", resourceCulture);
            }
        }

        public static string DiscountExpiredBody {
            get {
                return ResourceManager.GetString("DiscountExpiredBody", resourceCulture);
            }
        }

        public static string DiscountExpiredHeader {
            get {
                return ResourceManager.GetString("DiscountExpiredHeader", resourceCulture);
            }
        }

        public static string DiscountGroupDisabledBody {
            get {
                return ResourceManager.GetString("DiscountGroupDisabledBody", resourceCulture);
            }
        }

        public static string DiscountGroupDisabledHeader {
            get {
                return ResourceManager.GetString("DiscountGroupDisabledHeader", resourceCulture);
            }
        }

        public static string DiscountGroupDisabledNotOverwrittenByCourseBody {
            get {
                return ResourceManager.GetString("DiscountGroupDisabledNotOverwrittenByCourseBody", resourceCulture);
            }
        }

        public static string DiscountGroupDisabledNotOverwrittenByCourseHeader {
            get {
                return ResourceManager.GetString("DiscountGroupDisabledNotOverwrittenByCourseHeader", resourceCulture);
            }
        }

        public static string GloballyDisabledBody {
            get {
                return ResourceManager.GetString("GloballyDisabledBody", resourceCulture);
            }
        }

        public static string GloballyDisabledHeader {
            get {
                return ResourceManager.GetString("GloballyDisabledHeader", resourceCulture);
            }
        }

        public static string PendingReductionBody {
            get {
                return ResourceManager.GetString("PendingReductionBody", resourceCulture);
            }
        }

        public static string PendingReductionHeader {
            get {
                return ResourceManager.GetString("PendingReductionHeader", resourceCulture);
            }
        }
    }
}
