namespace cyvivan.Connect.ServiceInterface.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Coupon {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Coupon() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("cyvivan.Connect.ServiceInterface.Localization.Coupon", typeof(Coupon).Assembly);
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

        public static string CouponCodeDeliveredBody {
            get {
                return ResourceManager.GetString("CouponCodeDeliveredBody", resourceCulture);
            }
        }

        public static string CouponCodeDeliveredHeader {
            get {
                return ResourceManager.GetString("CouponCodeDeliveredHeader", resourceCulture);
            }
        }

        public static string CouponCodeMissing {
            get {
                return ResourceManager.GetString("CouponCodeMissing", resourceCulture);
            }
        }

        public static string CouponCreatedBody {
            get {
                return ResourceManager.GetString("CouponCreatedBody", resourceCulture);
            }
        }

        public static string CouponCreatedHeader {
            get {
                return ResourceManager.GetString("CouponCreatedHeader", resourceCulture);
            }
        }

        public static string CouponExpired {
            get {
                return ResourceManager.GetString("CouponExpired", resourceCulture);
            }
        }

        public static string CouponNotFound {
            get {
                return ResourceManager.GetString("CouponNotFound", resourceCulture);
            }
        }

        public static string CouponNumberMissing {
            get {
                return ResourceManager.GetString("CouponNumberMissing", resourceCulture);
            }
        }

        public static string CouponRedeemedBody {
            get {
                return ResourceManager.GetString("CouponRedeemedBody", resourceCulture);
            }
        }

        public static string CouponRedeemedHeader {
            get {
                return ResourceManager.GetString("CouponRedeemedHeader", resourceCulture);
            }
        }

        public static string CouponVerificationFailed {
            get {
                return ResourceManager.GetString("CouponVerificationFailed", resourceCulture);
            }
        }

        public static string DuplicateCoupons {
            get {
                return ResourceManager.GetString("DuplicateCoupons", resourceCulture);
            }
        }

        public static string InvalidAttendantCoupon {
            get {
                return ResourceManager.GetString("InvalidAttendantCoupon", resourceCulture);
            }
        }

        public static string InvalidCouponValue {
            get {
                return ResourceManager.GetString("InvalidCouponValue", resourceCulture);
            }
        }

        public static string InvalidQuantityCoupon {
            get {
                return ResourceManager.GetString("InvalidQuantityCoupon", resourceCulture);
            }
        }

        public static string NoFundsLeft {
            get {
                return ResourceManager.GetString("NoFundsLeft", resourceCulture);
            }
        }
    }
}
