namespace cyvivan.Connect.ServiceInterface.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Promotions {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Promotions() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("cyvivan.Connect.ServiceInterface.Localization.Promotions", typeof(Promotions).Assembly);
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

        public static string CodeAlreadyRedeemed {
            get {
                return ResourceManager.GetString("CodeAlreadyRedeemed", resourceCulture);
            }
        }

        public static string CodeNotFound {
            get {
                return ResourceManager.GetString("CodeNotFound", resourceCulture);
            }
        }

        public static string CodeRequiresLogin {
            get {
                return ResourceManager.GetString("CodeRequiresLogin", resourceCulture);
            }
        }

        public static string DisabledBody {
            get {
                return ResourceManager.GetString("DisabledBody", resourceCulture);
            }
        }

        public static string DisabledHeader {
            get {
                return ResourceManager.GetString("DisabledHeader", resourceCulture);
            }
        }

        public static string NotFoundBody {
            get {
                return ResourceManager.GetString("NotFoundBody", resourceCulture);
            }
        }

        public static string NotFoundHeader {
            get {
                return ResourceManager.GetString("NotFoundHeader", resourceCulture);
            }
        }

        public static string PromotionExpiredBody {
            get {
                return ResourceManager.GetString("PromotionExpiredBody", resourceCulture);
            }
        }

        public static string PromotionExpiredHeader {
            get {
                return ResourceManager.GetString("PromotionExpiredHeader", resourceCulture);
            }
        }

        public static string PromotionNotFoundForCode {
            get {
                return ResourceManager.GetString("PromotionNotFoundForCode", resourceCulture);
            }
        }

        public static string PromotionNotStartedYetBody {
            get {
                return ResourceManager.GetString("PromotionNotStartedYetBody", resourceCulture);
            }
        }

        public static string PromotionNotStartedYetHeader {
            get {
                return ResourceManager.GetString("PromotionNotStartedYetHeader", resourceCulture);
            }
        }
    }
}
