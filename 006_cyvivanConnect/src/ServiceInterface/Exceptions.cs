/*
 * Defines the service's exception hierarchy. Every type passes an error code and message to the
 * base class, which hands them to ServiceStack through IResponseStatusConvertible. Subclasses
 * differ in their default code, in whether callers may pass their own code (a null one falls back
 * to the default), and in whether SendNotificationOnError is switched off. Parameterless
 * constructors, apart from the few noted below, add no code of their own and end at the base
 * default. ThrowIfEmpty at the end turns an empty GlobalId into an argument exception.
 */
using System;
using ServiceStack;
using ServiceStack.FluentValidation;
using ServiceStack.Host.Handlers;
using ServiceStack.Model;
using ServiceStack.Serialization;
using ServiceStack.Text;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Base exception carrying an ErrorCode that ServiceStack copies into ResponseStatus. The
    /// parameterless constructor keeps the code "cyvivanConnectException".
    /// </summary>
    public class cyvivanConnectException : Exception, IResponseStatusConvertible
    {
        /// <summary>
        /// True by default; UnauthorizedException and AccessDeniedException override it to false,
        /// which also holds for any type derived from them.
        /// </summary>
        public virtual bool SendNotificationOnError => true;

        /// <summary>
        /// Prefixes for codes; the warn prefix builds the OrderNotFoundException and
        /// NoDataFoundException codes, for example "warn.ws.OrderNotFound".
        /// </summary>
        public const string ERROR_WS_PREFIX = "error.ws.";
        public const string WARN_WS_PREFIX = "warn.ws.";

        /// <summary>
        /// Kept whenever no constructor sets a code, which includes subclasses' parameterless
        /// constructors that chain here implicitly.
        /// </summary>
        private string _errorCode = "cyvivanConnectException";
        
        public cyvivanConnectException()
        {
        }

        /// <summary>
        /// Stores the code as given, null included; only some subclasses replace a null code with
        /// their default.
        /// </summary>
        public cyvivanConnectException(string errorCode, string message)
            : base(message)
        {
            _errorCode = errorCode;
        }

        public cyvivanConnectException(string errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            _errorCode = errorCode;
        }

        /// <summary>
        /// Settable after construction; ToResponseStatus reads whatever value it holds at
        /// conversion time.
        /// </summary>
        public string ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        /// <summary>
        /// Explicit implementation, reachable only through the interface; it copies just code and
        /// message, leaving out the stack trace and the inner exception.
        /// </summary>
        ResponseStatus IResponseStatusConvertible.ToResponseStatus()
        {
            // A null ErrorCode is passed through as null.
            return new ResponseStatus
            {
                ErrorCode = ErrorCode,
                Message = Message
            };
        }
    }

    /// <summary>
    /// The parameterless constructor falls back to the base code "cyvivanConnectException", not
    /// "NoDatabaseConnection".
    /// </summary>
    public class NoDatabaseConnectionException : cyvivanConnectException
    {
        public NoDatabaseConnectionException()
        {
        }

        public NoDatabaseConnectionException(string message, Exception innerException) 
            : base("NoDatabaseConnection", message, innerException)
        {
        }

        public NoDatabaseConnectionException(string message)
            : base("NoDatabaseConnection", message)
        {
        }
    }

    public class cyvivanConnectArgumentException : cyvivanConnectException
    {
        /// <summary>
        /// A null message makes Exception.Message return the framework's generic default text.
        /// </summary>
        public cyvivanConnectArgumentException()
            : base("InvalidArgument", null)
        {
        }

        public cyvivanConnectArgumentException(string message)
            : base("InvalidArgument", message)
        {
        }

        public cyvivanConnectArgumentException(string message, Exception innerException)
            : base("InvalidArgument", message, innerException)
        {
        }
    }

    public class cyvivanConnectArgumentMissingException : cyvivanConnectException
    {
        /// <summary>
        /// Set only by the constructors that take a name; the parameterless one leaves it null.
        /// </summary>
        public string ArgumentName { get; set; }

        public cyvivanConnectArgumentMissingException()
            : base("ArgumentMissing", null)
        {
        }

        /// <summary>
        /// For example, argumentName "courseId" with no message gives "courseId is missing."; the
        /// three-argument constructor repeats the fallback for direct callers.
        /// </summary>
        public cyvivanConnectArgumentMissingException(string argumentName, string message = null) 
            : this (argumentName, message ?? argumentName + " is missing.", null)
        {
        }

        public cyvivanConnectArgumentMissingException(string argumentName, string message, Exception innerException)
            : base("ArgumentMissing", message ?? argumentName + " is missing.", innerException)
        {
            ArgumentName = argumentName;
        }
    }

    public class UnauthorizedException : cyvivanConnectException
    {
        /// <summary>
        /// Disables notifications for this type and its subclasses.
        /// </summary>
        public override bool SendNotificationOnError => false;
        public UnauthorizedException()
        {
        }

        public UnauthorizedException(string message, Exception innerException) 
            : base("Unauthorized", message, innerException)
        {
        }

        public UnauthorizedException(string message)
            : base("Unauthorized", message)
        {
        }
    }

    /// <summary>
    /// Same as UnauthorizedException apart from the "AccessDenied" code.
    /// </summary>
    public class AccessDeniedException : cyvivanConnectException
    {
        public override bool SendNotificationOnError => false;
        public AccessDeniedException()
        {
        }

        public AccessDeniedException(string message, Exception innerException)
            : base("AccessDenied", message, innerException)
        {
        }

        public AccessDeniedException(string message)
            : base("AccessDenied", message)
        {
        }
    }

    /// <summary>
    /// Root of the not-found family: the code-taking constructors let subclasses set their own
    /// code, with null falling back to "NotFoundException".
    /// </summary>
    public class NotFoundException : cyvivanConnectException
    {
        /// <summary>
        /// Unlike most types here, the parameterless constructor sets both a code and a message.
        /// </summary>
        public NotFoundException()
            : base("NotFoundException", "Entity not found!")
        {
        }

        /// <summary>
        /// One string selects this message overload; two strings always bind to the
        /// code-and-message overload, since a string cannot be the Exception argument.
        /// </summary>
        public NotFoundException(string message, Exception innerException = null) 
            : base("NotFoundException", message, innerException)
        {
        }

        /// <summary>
        /// For example, (null, "x", null) gives code "NotFoundException" with message "x".
        /// </summary>
        public NotFoundException(string errorCode, string message, Exception innerException) 
            : base(errorCode ?? "NotFoundException", message, innerException)
        {
        }

        public NotFoundException(string errorCode, string message)
            : base(errorCode ?? "NotFoundException", message)
        {
        }
    }

    public class UserAccountNotFoundException : NotFoundException
    {
        /// <summary>
        /// The parameterless constructor chains to NotFoundException's, so the instance carries
        /// "NotFoundException" and "Entity not found!" rather than the user-account code; the same
        /// holds for every NotFoundException subclass below.
        /// </summary>
        public UserAccountNotFoundException()
        {
        }

        public UserAccountNotFoundException(string message, Exception innerException) 
            : base("UserAccountNotFound", message, innerException)
        {
        }

        public UserAccountNotFoundException(string message) 
            : base("UserAccountNotFound", message)
        {
        }
    }

    public class OrderNotFoundException : NotFoundException
    {
        public OrderNotFoundException()
        {
        }

        public OrderNotFoundException(string message, Exception innerException) 
            : base(WARN_WS_PREFIX + "OrderNotFound", message, innerException)
        {
        }

        public OrderNotFoundException(string message) 
            : base(WARN_WS_PREFIX + "OrderNotFound", message)
        {
        }
    }

    public class NoDataFoundException : NotFoundException
    {
        public NoDataFoundException()
        {
        }

        public NoDataFoundException(string message, Exception innerException) 
            : base(WARN_WS_PREFIX + "NoDataFoundException", message, innerException)
        {
        }

        public NoDataFoundException(string message)
            : base(WARN_WS_PREFIX + "NoDataFoundException", message)
        {
        }
    }

    /// <summary>
    /// Derives from NotFoundException, so handlers catching that type also catch this one and
    /// BadConfigException.
    /// </summary>
    public class ReportingDataException : NotFoundException
    {
        public ReportingDataException()
        {
        }

        public ReportingDataException(string message, Exception innerException) 
            : base("error.ws.reporting.fetchdata.error", message, innerException)
        {
        }

        public ReportingDataException(string message) 
            : base("error.ws.reporting.fetchdata.error", message)
        {
        }
    }

    public class BadConfigException : NotFoundException
    {
        public BadConfigException()
        {
        }

        public BadConfigException(string message, Exception innerException) 
            : base("error.ws.BadConfigException", message, innerException)
        {
        }

        public BadConfigException(string message) 
            : base("error.ws.BadConfigException", message)
        {
        }
    }

    /// <summary>
    /// Same constructor layout as NotFoundException but directly under the base, with
    /// "error.ws.ReportingException" as the default code.
    /// </summary>
    public class ReportingException : cyvivanConnectException
    {
        public ReportingException()
        {
        }

        public ReportingException(string message, Exception innerException = null) 
            : base("error.ws.ReportingException", message, innerException)
        {
        }

        public ReportingException(string errorCode, string message, Exception innerException) 
            : base(errorCode ?? "error.ws.ReportingException", message, innerException)
        {
        }

        public ReportingException(string errorCode, string message)
            : base(errorCode ?? "error.ws.ReportingException", message)
        {
        }
    }

    /// <summary>
    /// This and the following types share one layout: message constructors use a fixed code,
    /// code-taking ones substitute it for null, and the parameterless one keeps the base default.
    /// </summary>
    public class SqlMigrationException : cyvivanConnectException
    {
        public SqlMigrationException()
        {
        }

        public SqlMigrationException(string message, Exception innerException = null) 
            : base("SqlMigrationException", message, innerException)
        {
        }

        public SqlMigrationException(string errorCode, string message, Exception innerException) 
            : base(errorCode ?? "SqlMigrationException", message, innerException)
        {
        }

        public SqlMigrationException(string errorCode, string message)
            : base(errorCode ?? "SqlMigrationException", message)
        {
        }
    }

    public class SqlSetupMigrationException : cyvivanConnectException
    {
        public SqlSetupMigrationException()
        {
        }

        public SqlSetupMigrationException(string message, Exception innerException = null) 
            : base("SqlSetupMigrationException", message, innerException)
        {
        }

        public SqlSetupMigrationException(string errorCode, string message, Exception innerException) 
            : base(errorCode ?? "SqlSetupMigrationException", message, innerException)
        {
        }

        public SqlSetupMigrationException(string errorCode, string message)
            : base(errorCode ?? "SqlSetupMigrationException", message)
        {
        }
    }

    public class SendMailException : cyvivanConnectException
    {
        public SendMailException()
        {
        }

        public SendMailException(string message, Exception innerException = null) 
            : base("SendMailException", message, innerException)
        {
        }

        public SendMailException(string errorCode, string message, Exception innerException) 
            : base(errorCode ?? "SendMailException", message, innerException)
        {
        }

        public SendMailException(string errorCode, string message)
            : base(errorCode ?? "SendMailException", message)
        {
        }
    }

    /// <summary>
    /// Uses the same "SendMailException" code as SendMailException, so a ResponseStatus cannot tell
    /// the two apart; only the exception type differs.
    /// </summary>
    public class SaveMailException : cyvivanConnectException
    {
        public SaveMailException()
        {
        }

        public SaveMailException(string message, Exception innerException = null)
            : base("SendMailException", message, innerException)
        {
        }

        public SaveMailException(string errorCode, string message, Exception innerException)
            : base(errorCode ?? "SendMailException", message, innerException)
        {
        }

        public SaveMailException(string errorCode, string message)
            : base(errorCode ?? "SendMailException", message)
        {
        }
    }

    public class MailNoLongerRequiredException : cyvivanConnectException
    {
        public MailNoLongerRequiredException()
        {
        }

        public MailNoLongerRequiredException(string message, Exception innerException = null)
            : base("MailNoLongerRequired", message, innerException)
        {
        }

        public MailNoLongerRequiredException(string errorCode, string message, Exception innerException)
            : base(errorCode ?? "MailNoLongerRequired", message, innerException)
        {
        }

        public MailNoLongerRequiredException(string errorCode, string message)
            : base(errorCode ?? "MailNoLongerRequired", message)
        {
        }
    }

    /// <summary>
    /// QrCodeNotRecognizedException derives from this, so a handler for this type catches both.
    /// </summary>
    public class QrCodeException : cyvivanConnectException
    {
        public QrCodeException()
        {
        }

        public QrCodeException(string message, Exception innerException = null)
            : base("error.ws..qr", message, innerException)
        {
        }

        public QrCodeException(string errorCode, string message, Exception innerException)
            : base(errorCode ?? "error.ws..qr", message, innerException)
        {
        }

        public QrCodeException(string errorCode, string message)
            : base(errorCode ?? "error.ws..qr", message)
        {
        }
    }

    public class QrCodeNotRecognizedException : QrCodeException
    {
        /// <summary>
        /// Public constant, also the fallback for a null code in the code-taking constructors.
        /// </summary>
        public const string ERROR_CODE = "error.ws..qr.notRecognized";

        /// <summary>
        /// Chains through QrCodeException's parameterless constructor, so the code is the base
        /// default, not ERROR_CODE.
        /// </summary>
        public QrCodeNotRecognizedException()
        {
        }

        public QrCodeNotRecognizedException(string message, Exception innerException = null)
            : base(ERROR_CODE, message, innerException)
        {
        }

        public QrCodeNotRecognizedException(string errorCode, string message, Exception innerException)
            : base(errorCode ?? ERROR_CODE, message, innerException)
        {
        }

        public QrCodeNotRecognizedException(string errorCode, string message)
            : base(errorCode ?? ERROR_CODE, message)
        {
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// Throws when IsEmpty reports true. The name only feeds the default message, for example
        /// "orderId" gives "'orderId' should not be empty.", and a non-null message replaces it.
        /// </summary>
        public static void ThrowIfEmpty(this GlobalId id, string name, string message = null)
        {
            if (id.IsEmpty()) throw new cyvivanConnectArgumentException(message ?? "'" + name + "' should not be empty.");
        }
    }
}
