namespace cyvivan.Connect.ServiceInterface.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class UserAccount {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal UserAccount() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("cyvivan.Connect.ServiceInterface.Localization.UserAccount", typeof(UserAccount).Assembly);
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

        public static string AccountAlreadyVerified {
            get {
                return ResourceManager.GetString("AccountAlreadyVerified", resourceCulture);
            }
        }

        public static string AccountInactive {
            get {
                return ResourceManager.GetString("AccountInactive", resourceCulture);
            }
        }

        public static string AccountNotVerified {
            get {
                return ResourceManager.GetString("AccountNotVerified", resourceCulture);
            }
        }

        public static string BankAlreadyDeleted {
            get {
                return ResourceManager.GetString("BankAlreadyDeleted", resourceCulture);
            }
        }

        public static string BaseLinkMissing {
            get {
                return ResourceManager.GetString("BaseLinkMissing", resourceCulture);
            }
        }

        public static string Deleted {
            get {
                return ResourceManager.GetString("Deleted", resourceCulture);
            }
        }

        public static string DuplicateBank {
            get {
                return ResourceManager.GetString("DuplicateBank", resourceCulture);
            }
        }

        public static string ExternalAuthenticationError {
            get {
                return ResourceManager.GetString("ExternalAuthenticationError", resourceCulture);
            }
        }

        public static string InsufficientRights {
            get {
                return ResourceManager.GetString("InsufficientRights", resourceCulture);
            }
        }

        public static string InvalidEmailAdress {
            get {
                return ResourceManager.GetString("InvalidEmailAdress", resourceCulture);
            }
        }

        public static string InvalidVerificationToken {
            get {
                return ResourceManager.GetString("InvalidVerificationToken", resourceCulture);
            }
        }

        public static string LecturerAccountConflict {
            get {
                return ResourceManager.GetString("LecturerAccountConflict", resourceCulture);
            }
        }

        public static string LecturerAccountConflictInternalMessage {
            get {
                return ResourceManager.GetString("LecturerAccountConflictInternalMessage", resourceCulture);
            }
        }

        public static string LoginAlreadyExists {
            get {
                return ResourceManager.GetString("LoginAlreadyExists", resourceCulture);
            }
        }

        public static string NewRegistrationBody {
            get {
                return ResourceManager.GetString("NewRegistrationBody", resourceCulture);
            }
        }

        public static string NewRegistrationHeader {
            get {
                return ResourceManager.GetString("NewRegistrationHeader", resourceCulture);
            }
        }

        public static string NoLinkedUser {
            get {
                return ResourceManager.GetString("NoLinkedUser", resourceCulture);
            }
        }

        public static string NoValidEmailAddress {
            get {
                return ResourceManager.GetString("NoValidEmailAddress", resourceCulture);
            }
        }

        public static string PasswordMissing {
            get {
                return ResourceManager.GetString("PasswordMissing", resourceCulture);
            }
        }

        public static string PersonNotFound {
            get {
                return ResourceManager.GetString("PersonNotFound", resourceCulture);
            }
        }

        public static string SessionExpired {
            get {
                return ResourceManager.GetString("SessionExpired", resourceCulture);
            }
        }

        public static string Unauthorized {
            get {
                return ResourceManager.GetString("Unauthorized", resourceCulture);
            }
        }

        public static string UserAccountIdMissing {
            get {
                return ResourceManager.GetString("UserAccountIdMissing", resourceCulture);
            }
        }

        public static string UsernameAlreadyExistsBody {
            get {
                return ResourceManager.GetString("UsernameAlreadyExistsBody", resourceCulture);
            }
        }

        public static string UserNameMissing {
            get {
                return ResourceManager.GetString("UserNameMissing", resourceCulture);
            }
        }

        public static string VerificationNotActive {
            get {
                return ResourceManager.GetString("VerificationNotActive", resourceCulture);
            }
        }

        public static string VerificationTokenExpired {
            get {
                return ResourceManager.GetString("VerificationTokenExpired", resourceCulture);
            }
        }

        public static string VerificationTokenMissing {
            get {
                return ResourceManager.GetString("VerificationTokenMissing", resourceCulture);
            }
        }
    }
}
