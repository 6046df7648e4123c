/*
 * Settings groups the configuration sections. Its Encrypt and Decrypt fan out to the sections that
 * hold secrets: passwords and the target connection string. Each section derives from
 * EncryptedBase and overrides encryptContent and decryptContent for its own fields, with
 * ExportOptions also passing the call on to its nested RabbitMqConfig. cyvivanConnectState holds
 * runtime status, using Interlocked operations for counters, timestamps and connection flags. It
 * raises Connected once both the database and the message queue server are connected.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;
using ServiceStack;
using ServiceStack.Web;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Properties are virtual, so a subclass or proxy can override any section.
    /// </summary>
    public class Settings
    {
        public virtual GlobalOptions GlobalOptions { get; set; }
        public virtual RabbitMqConfig RabbitMqConfig { get; set; }
        public virtual SmtpConfig SmtpConfig { get; set; }
        public virtual SmtpConfig BulkSmtpConfig { get; set; }
        public virtual TargetSystemConfig TargetSystemOptions { get; set; }
        public virtual BookingOptions BookingOptions { get; set; }
        public virtual SearchOptionsConfig SearchOptions { get; set; }
        public virtual MandateOptions MandateOptions { get; set; }
        public virtual ExportOptions ExportOptions { get; set; }
        public virtual NotificationOptions NotificationOptions { get; set; }
        public virtual Pop3LegacyImportOrderOptions Pop3LegacyImportOrderOptions { get; set; }
        public virtual TestOptions TestOptions { get; set; }
        public virtual UserAccountOptions UserAccountOptions { get; set; }
        public virtual LecturerAccountOptions LecturerAccountOptions { get; set; }
        public virtual CourseRequestOptions CourseRequestOptions { get; set; }
        public virtual ActionUrls ActionUrls { get; set; }
        public virtual QrCodeOptions QrCodeOptions { get; set; }
        public virtual AuditOptions AuditOptions { get; set; }

        /// <summary>
        /// Only SmtpConfig, BulkSmtpConfig, Pop3LegacyImportOrderOptions, ExportOptions,
        /// RabbitMqConfig and TargetSystemOptions are encrypted here. A null section is skipped. A
        /// new section with secrets must be added both here and in Decrypt.
        /// </summary>
        public void Encrypt()
        {
            if (SmtpConfig != null)
            {
                SmtpConfig.Encrypt();
            }

            if (BulkSmtpConfig != null)
            {
                BulkSmtpConfig.Encrypt();
            }

            if (Pop3LegacyImportOrderOptions != null)
            {
                Pop3LegacyImportOrderOptions.Encrypt();
            }

            if (ExportOptions != null)
            {
                ExportOptions.Encrypt();
            }

            if (RabbitMqConfig != null)
            {
                RabbitMqConfig.Encrypt();
            }

            if (TargetSystemOptions != null)
            {
                TargetSystemOptions.Encrypt();
            }
        }

        /// <summary>
        /// Mirrors Encrypt over the same six sections. Keep both lists in step, or a section
        /// encrypted on save would stay encrypted after loading.
        /// </summary>
        public void Decrypt()
        {
            if (SmtpConfig != null)
            {
                SmtpConfig.Decrypt();
            }

            if (BulkSmtpConfig != null)
            {
                BulkSmtpConfig.Decrypt();
            }

            if (Pop3LegacyImportOrderOptions != null)
            {
                Pop3LegacyImportOrderOptions.Decrypt();
            }

            if (ExportOptions != null)
            {
                ExportOptions.Decrypt();
            }

            if (RabbitMqConfig != null)
            {
                RabbitMqConfig.Decrypt();
            }

            if (TargetSystemOptions != null)
            {
                TargetSystemOptions.Decrypt();
            }
        }

        /// <summary>
        /// Key names for the persisted export and mail statistics. Several match property names on
        /// cyvivanConnectState (for example LastFullExportStats), so renaming either side breaks
        /// the pairing.
        /// </summary>
        public static class ExportStats
        {
            public const string LAST_FULL_CONTACTS = "LastFullContactStats";
            public const string LAST_DIFF_CONTACTS = "LastDiffContactStats";
            public const string LAST_FULL_EXPORT = "LastFullExportStats";
            public const string LAST_DIFF_EXPORT = "LastDiffExportStats";
            public const string LAST_STATUS_EXPORT = "LastStatusExportStatus";
            public const string LAST_DIFF_STATUS_EXPORT = "LastDiffStatusExportStatus";
            public const string LAST_FULL_IMAGE_EXPORT = "LastFullImageExportStatus";
            public const string LAST_DIFF_IMAGE_EXPORT = "LastDiffImageExportStatus";
            public const string LAST_MAILCHECK = "LastMailCheck";
            public const string LAST_MAILSENT = "LastMailSent";
            public const string LAST_ORDER = "LastOrder";
            public const string VENDOR_ID = "VendorId";
        }
    }

    /// <summary>
    /// Only UploadPassword and the nested ExportMqServer are encrypted; the schedules, flags and
    /// sizes stay in plain form.
    /// </summary>
    public class ExportOptions: EncryptedBase
    {
        public virtual bool Enabled { get; set; }
        public virtual string UploadUserName { get; set; }
        public virtual string UploadPassword { get; set; }
        public virtual bool ExportToV3{ get; set; }
        public virtual RabbitMqConfig ExportMqServer { get; set; }
        public virtual bool EnableScheduledDiffCourseUpdate { get; set; }
        public virtual string DiffCourseUpdateSchedule { get; set; }
        public virtual bool EnableScheduledFullCourseUpdate { get; set; }
        public virtual string FullCourseUpdateSchedule { get; set; }
        public virtual bool EnableScheduledFullCourseStatusUpdate { get; set; }
        public virtual string FullCourseStatusUpdateSchedule { get; set; }
        public virtual bool EnableDiffImageUpload { get; set; }
        public virtual bool EnableFullContactExport { get; set; }
        public virtual bool EnableDiffContactExport { get; set; }
        public virtual string DiffImageUploadSchedule { get; set; }
        public virtual string FullContactExportSchedule { get; set; }
        public virtual string DiffContactExportSchedule { get; set; }
        public virtual bool DisableSharedConfigExport { get; set; }
        public virtual string SharedConfigExportSchedule { get; set; }
        public ExportCourseCachingStrategy ExportCourseCachingStrategy { get; set; }
        public virtual int FullExportPackageSize { get; set; }
        public virtual int DiffExportPackageSize { get; set; }
        public virtual int StatusExportPackageSize { get; set; }
        public virtual bool DisableRandomizedCronJobs { get; set; }
        public virtual SplitTitleStrategy SplitTitleStrategy { get; set; }
        public virtual int ExportSqlCommandTimeout { get; set; }
        public virtual int ExportTarget { get; set; }
        public virtual bool ExportLocalizedContents { get; set; }
        public virtual bool RemoveUnlocalizedContents { get; set; }
        public virtual BookableEnum DefaultBookingState { get; set; }
        public virtual BookableEnum DefaultStateAfterRegistrationDeadline { get; set; }
        public virtual int? DefaultFewSeatsLeftThreshold { get; set; }
        public virtual bool? RecomputeCourseFees { get; set; }
        public virtual bool SuppressFillInCourseDate { get; set; }
        public virtual int? MaxOriginalImageSize { get; set; }
        public virtual bool EnableV2GCooperation { get; set; }
        public virtual bool EnablePortalRegistrationsExport { get; set; }
        public virtual string PortalRegistrationsExportSchedule { get; set; }
        public virtual bool EnableOrganizationsExport { get; set; }
        
        /// <summary>
        /// The nested queue server's own Encrypt handles its Password and ProxyPassword. Skipping
        /// the null check would throw when no export queue server is configured.
        /// </summary>
        protected override void encryptContent()
        {
            UploadPassword = encryptString(UploadPassword);
            if (ExportMqServer != null)
            {
                ExportMqServer.Encrypt();
            }
        }

        protected override void decryptContent()
        {
            UploadPassword =  decryptString(UploadPassword);
            if (ExportMqServer != null)
            {
                ExportMqServer.Decrypt();
            }
        }
    }

    public class RabbitMqConfig : EncryptedBase
    {
        public virtual string Host { get; set; }
        public virtual string VirtualHost { get; set; }
        public virtual string Username { get; set; }
        public virtual string Password { get; set; }
        public virtual int Port { get; set; }
        public virtual bool EnableSSL { get; set; }
        public virtual string SSLServerName { get; set; }
        public virtual ushort HeartBeatInterval { get; set; }
        public virtual int ConnectionTimeout { get; set; }
        public virtual string ProxyHost { get; set; }
        public virtual string ProxyUsername { get; set; }
        public virtual string ProxyPassword { get; set; }
        public virtual int ProxyPort { get; set; }
        public virtual bool DisableOneWayQueues { get; set; }
        public virtual bool ProxyEnableIPv6 { get; set; }

        /// <summary>
        /// Both Password and ProxyPassword go through the same string routine; the other connection
        /// fields stay readable.
        /// </summary>
        protected override void encryptContent()
        {
            Password = encryptString(Password);
            ProxyPassword = encryptString(ProxyPassword);
        }

        protected override void decryptContent()
        {
            Password = decryptString(Password);
            ProxyPassword = decryptString(ProxyPassword);
        }
        /// <summary>
        /// Creates a new deep copy of the object
        /// </summary>
        /// <returns>Deep Copy</returns>
        public RabbitMqConfig Clone()
        {
            // Every declared property, plus IsEncrypted, is copied. The copy keeps passwords in
            // the same encrypted or plain state as the source. All members are strings or value
            // types, so the copy shares no mutable state. A property added to the class must also
            // be added here, or clones will lose it.
            return new RabbitMqConfig
            {
                Host = Host,
                VirtualHost = VirtualHost,
                Username = Username,
                Password = Password,
                Port = Port,
                EnableSSL = EnableSSL,
                SSLServerName = SSLServerName,
                HeartBeatInterval = HeartBeatInterval,
                ConnectionTimeout = ConnectionTimeout,
                IsEncrypted = IsEncrypted,
                ProxyHost = ProxyHost,
                ProxyPort = ProxyPort,
                ProxyPassword = ProxyPassword,
                ProxyUsername = ProxyUsername,
                DisableOneWayQueues = DisableOneWayQueues,
                ProxyEnableIPv6 = ProxyEnableIPv6
            };
        }
    }

    [DataContract]
    public class SearchOptionsConfig
    {
        [DataMember]
        public virtual bool NoSearch { get; set; }

        [DataMember]
        public virtual int FindBankThreshold { get; set; }

        [DataMember]
        public virtual int FindPersonThreshold { get; set; }

        [DataMember]
        public virtual int? FindPersonWarningThreshold { get; set; }

        [DataMember]
        public virtual bool ExcludeLoginsFromSearch { get; set; }

        [DataMember]
        public virtual bool DoNotOverwriteAnyContactData { get; set; }

        [DataMember]
        public virtual string DoNotOverwriteTheseContactFields { get; set; }

        [DataMember]
        public virtual EmailMatchStrategyEnum EmailMatchStrategy { get; set; }
    }

    public class SmtpConfig : EncryptedBase
    {
        public virtual string Server { get; set; }
        public virtual int Port { get; set; }
        public virtual string User { get; set; }
        public virtual string Password { get; set; }
        public virtual int Timeout { get; set; }
        public virtual bool UseSSL { get; set; }
        public virtual bool IgnoreCertificates { get; set; }
        public virtual bool SkipMessageId { get; set; }

        /// <summary>
        /// Only Password is encrypted; server, user and port stay readable.
        /// </summary>
        protected override void encryptContent()
        {
            Password = encryptString(Password);
        }

        protected override void decryptContent()
        {
            Password = decryptString(Password);
        }
    }

    public class TestOptions
    {
        public virtual bool MockMailDelivery { get; set; }
        public virtual string OverwriteMailTo { get; set; }
        public virtual bool RollbackRegistrations { get; set; }
    }

    public class SqlCommand : IHasSortIndex
    {
        public string Name { get; set; }
        public string Group { get; set; }
        public string Statement { get; set; }
        public SqlCommandType Type { get; set; }
        public int SortIndex { get; set; }
        /// <summary>
        /// Derived from Type, not stored separately, so it always matches the command type.
        /// </summary>
        public bool IsVariable => Type == SqlCommandType.Variable;
        public bool IsVirtual { get; set; }
        public bool IsCustom { get; set; }

        public override string ToString()
        {
            // A null Statement prints as empty, and surrounding whitespace is trimmed. For
            // example, Name "init", Type Variable, Statement " select 1 " gives "init (Variable -
            // select 1)".
            return $"{Name} ({Type} - {(Statement ?? "").Trim()})";
        }
    }

    public class SqlVariable
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
    }

    [DataContract]
    public class TargetSystemConfig : EncryptedBase
    {
        [DataMember]
        public virtual string ConnectionString { get; set; }

        [DataMember]
        public virtual DbTypeEnum DbType { get; set; }

        [DataMember]
        public virtual TargetSystemEnum TargetType { get; set; }

        [DataMember]
        public virtual string UserId { get; set; }

        [DataMember]
        [ApiMember(Name = nameof(GlobalSqlCommandTimeout), DataType = "int", Description = "Command timeout for all statements.", IsRequired = false)]
        public virtual int GlobalSqlCommandTimeout { get; set; }

        /// <summary>
        /// Unlike the other members it has no [DataMember], so data-contract serialization of this
        /// class leaves it out.
        /// </summary>
        [ApiMember(Name = nameof(MaxDbTransactionScope), DataType = nameof(DbTransactionScope), Description = "Allow db transaction of given scope", IsRequired = false)]
        public virtual DbTransactionScope MaxDbTransactionScope { get; set; }

        /// <summary>
        /// Only the connection string is encrypted, since it can hold credentials; DbType and
        /// TargetType stay readable.
        /// </summary>
        protected override void encryptContent()
        {
            ConnectionString = encryptString(ConnectionString);
        }

        protected override void decryptContent()
        {
            ConnectionString = decryptString(ConnectionString);
        }
    }

    /// <summary>
    /// Process-wide status: version info, connection flags, counters, export statistics and host
    /// information. Flags, counters and timestamps use Interlocked so concurrent threads can update
    /// them; the other properties are plain auto-properties.
    /// </summary>
    public class cyvivanConnectState
    {
        private string dbmsVersion;

        // ReSharper disable once InconsistentNaming
        private const int FALSE = 0;

        // ReSharper disable once InconsistentNaming
        private const int TRUE = 1;

        /// <summary>
        /// Static, so it is shared across every instance. Once any instance has raised Connected,
        /// this stays 1 and no instance raises it again in the process.
        /// </summary>
        private static int _lockConnected;
        private int _databaseConnected;
        public string Version { get; set; }
        public string DbVersion { get; set; }

        public bool IsSqlServer { get; private set; }
        public bool IsSqlServer2016 { get; private set; }

        [IgnoreDataMember]
        public EventHandler Connected { get; set; }

        /// <summary>
        /// Setting this also recomputes IsSqlServer and IsSqlServer2016 from the DbType current at
        /// that moment. DbType must be set first; changing DbType later does not update the flags.
        /// </summary>
        public string DbmsVersion
        {
            get { return dbmsVersion; }
            set {
                dbmsVersion = value;
                if(DbType == DbTypeEnum.MSSQL && !value.IsNullOrEmpty())
                {
                    // e.g. from Microsoft SQL Server 2000 to MS SQL 2016: 8.0.384 / 9.0.5000 / 10.0.4000.0 / 11.0.5058.0 / 12.0.4100.1 / 13.0.4001.0
                    System.Version dbmsV;
                    // The major version picks the flags. "8.0.384" gives major 8, so IsSqlServer
                    // is true and IsSqlServer2016 false. "13.0.4001.0" gives major 13, so
                    // IsSqlServer is false and IsSqlServer2016 true. Majors 10 to 12 leave both
                    // false.
                    if(System.Version.TryParse(dbmsVersion, out dbmsV))
                    {
                        IsSqlServer = dbmsV.Major < 10;
                        IsSqlServer2016 = dbmsV.Major >= 13;
                    }
                    else
                    {
                        // Text that System.Version cannot parse clears both flags instead of
                        // keeping values from an earlier setting.
                        IsSqlServer = false;
                        IsSqlServer2016 = false;
                    }
                }
                else
                {
                    IsSqlServer = false;
                    IsSqlServer2016 = false;
                }
            }
        }
        public string DbmsEdition { get; set; }

        public DbTypeEnum DbType { get; set; }
        public TargetSystemEnum TargetSystemType { get; set; }

        public bool ConfigLoaded { get; set; }
        /// <summary>
        /// Stored as an int so that Interlocked.Exchange can swap it atomically and return the
        /// previous value.
        /// </summary>
        public bool DatabaseConnected
        {
            get { return _databaseConnected == TRUE; }
            set {
                //exacly once we switch from false to true while the synchronized field is false we will then trigger the event 
                if (Interlocked.Exchange(ref _databaseConnected, value ? TRUE : FALSE) == FALSE && _databaseConnected == TRUE
                    && MqServerConnected && Interlocked.CompareExchange(ref _lockConnected, TRUE, FALSE) == FALSE)
                {
                    // Reached only when the previous value was false, the new value is true, the
                    // queue server is already connected, and this call wins the compare-exchange
                    // on the static lock. Setting false, or setting true again, never raises the
                    // event.
                    Connected?.Invoke(this, new EventArgs());
                }
            }
        }
        public DateTime StartupTimeUtc { get; set; }

        private long _numberOfRequestSinceStartup;
        /// <summary>
        /// Interlocked.Read gives an atomic 64-bit read, so the count cannot tear on 32-bit
        /// platforms.
        /// </summary>
        public long NumberOfRequestSinceStartup => Interlocked.Read(ref _numberOfRequestSinceStartup);

        public void IncrementNumberOfRequest()
        {
            Interlocked.Increment(ref _numberOfRequestSinceStartup);
        }

        private long _lastMailCheck;
        public DateTime LastMailCheck
        {
            // The DateTime is kept as its ToBinary long. CompareExchange with 0 and 0 serves as an
            // atomic read that never changes the field. Before the first set, the field is 0,
            // which FromBinary returns as DateTime.MinValue.
            get { return DateTime.FromBinary(Interlocked.CompareExchange(ref _lastMailCheck, 0, 0)); }
            set { Interlocked.Exchange(ref _lastMailCheck, value.ToBinary()); }
        }
        private long _lastMailSent;
        public DateTime LastMailSent
        {
            get { return DateTime.FromBinary(Interlocked.CompareExchange(ref _lastMailSent, 0, 0)); }
            set { Interlocked.Exchange(ref _lastMailSent, value.ToBinary()); }
        }
        private long _lastOrder;
        public DateTime LastOrder
        {
            get { return DateTime.FromBinary(Interlocked.CompareExchange(ref _lastOrder, 0, 0)); }
            set { Interlocked.Exchange(ref _lastOrder, value.ToBinary()); }
        }
        private int _mqServerConnected;
        public bool MqServerConnected
        {
            get { return _mqServerConnected == TRUE; }
            set {
                //exacly once we switch from false to true while the synchronized field is false we will then trigger the event 
                if (Interlocked.Exchange(ref _mqServerConnected, value ? TRUE : FALSE) == FALSE & value && DatabaseConnected
                    && Interlocked.CompareExchange(ref _lockConnected, TRUE, FALSE) == FALSE)
                {
                    // Same once-only rule as DatabaseConnected, checked from this side. Whichever
                    // flag turns true second raises Connected, provided the static lock is still
                    // free.
                    Connected?.Invoke(this, new EventArgs());
                }
            }
        }

        private long _mqConsumers;
        /// <summary>
        /// Changed only through the increment and decrement methods. Each returns the new count
        /// after the atomic update.
        /// </summary>
        public long MqActiveConsumers => Interlocked.Read(ref _mqConsumers);

        public long DecrementMqConsumers()
        {
            return Interlocked.Decrement(ref _mqConsumers);
        }
        public long IncrementMqConsumers()
        {
            return Interlocked.Increment(ref _mqConsumers);
        }

        //
        // Export related stats. 
        //
        public CourseExportStats LastFullExportStats { get; set; }
        public CourseExportStats LastDiffExportStats { get; set; }
        public CourseExportStats LastDiffStatusExportStatus { get; set; }
        public CourseExportStats LastStatusExportStatus { get; set; }

        public ImageStats LastFullImageExportStatus { get; set; }
        public ImageStats LastDiffImageExportStatus { get; set; }

        public ContactExportStats LastFullContactStats { get; set; }
        public ContactExportStats LastDiffContactStats { get; set; }

        //
        // Info about the machine / operating system which the job is executed on. 
        //
        public long MemoryUsageSize { get; set; }
        public long FreeDiskSpace { get; set; }
        public string OperatingSystem { get; set; }
        public string MachineName { get; set; }
        public int ProcessorCount { get; set; }
        public string DotNetVersion { get; set; }

        //
        // Info about the legacy import mechanism (archive sizes)
        //
        public long OrderArchiveSize { get; set; }
        public long MailArchiveSize { get; set; }

        //
        // Vendor ID (for export to CYVIVAN Cloud)
        //
        public string VendorId { get; set; }

        //
        // Logging settings
        //
        public string LogLevelRoot { get; set; }
        public bool LogCombitEnabled { get; set; }


    }

}
