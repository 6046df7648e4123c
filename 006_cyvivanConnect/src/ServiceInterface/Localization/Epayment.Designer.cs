namespace cyvivan.Connect.ServiceInterface.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Epayment {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Epayment() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("cyvivan.Connect.ServiceInterface.Localization.Epayment", typeof(Epayment).Assembly);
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

        public static string AmountMissing {
            get {
                return ResourceManager.GetString("AmountMissing", resourceCulture);
            }
        }

        public static string EpaymentRejectedBody {
            get {
                return ResourceManager.GetString("EpaymentRejectedBody", resourceCulture);
            }
        }

        public static string EpaymentRejectedHeader {
            get {
                return ResourceManager.GetString("EpaymentRejectedHeader", resourceCulture);
            }
        }

        public static string FeeMissing {
            get {
                return ResourceManager.GetString("FeeMissing", resourceCulture);
            }
        }

        public static string InvalidAmount {
            get {
                return ResourceManager.GetString("InvalidAmount", resourceCulture);
            }
        }

        public static string InvalidPaymentMethod {
            get {
                return ResourceManager.GetString("InvalidPaymentMethod", resourceCulture);
            }
        }

        public static string InvoiceCreatedBody {
            get {
                return ResourceManager.GetString("InvoiceCreatedBody", resourceCulture);
            }
        }

        public static string InvoiceCreatedHeader {
            get {
                return ResourceManager.GetString("InvoiceCreatedHeader", resourceCulture);
            }
        }

        public static string PaymentMethodMissing {
            get {
                return ResourceManager.GetString("PaymentMethodMissing", resourceCulture);
            }
        }

        public static string PaymentRecordedBody {
            get {
                return ResourceManager.GetString("PaymentRecordedBody", resourceCulture);
            }
        }

        public static string PaymentRecordedHeader {
            get {
                return ResourceManager.GetString("PaymentRecordedHeader", resourceCulture);
            }
        }

        public static string TransactionIdMissing {
            get {
                return ResourceManager.GetString("TransactionIdMissing", resourceCulture);
            }
        }
    }
}
