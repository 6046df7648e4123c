/*
 * Reads and writes configuration data in several forms: JSV-encoded key/value entries under an
 * appSettings XML element, culture codes taken from virtual directory names, SQL templates looked
 * up without throwing, the file paths an e-mail template depends on, and course-status options and
 * default bulk-mail jobs built from the loaded Settings. A second group edits the application's
 * .exe.config file directly. It reads and sets the log4net root level and the "ListLabel
 * EnableDebug" flag. It also upgrades the runtime sku and assembly binding redirects, saving only
 * when something changed. The lazily created JSV serializer is the only static state, and
 * getSetting and saveSetting share it so values round-trip.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.IO;
using System.Xml.XPath;
using ServiceStack;
using ServiceStack.Auth;
using ServiceStack.IO;
using ServiceStack.Text;
using cyvivan.Connect.ServiceModel;


namespace cyvivan.Connect.ServiceInterface
{
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Built on first use and shared by the readers and the writer below, so a value stored by
        /// saveSetting is parsed back with the same JSV format.
        /// </summary>
        static Lazy<JsvStringSerializer> JsvSerializer =
            new Lazy<JsvStringSerializer>(() => new JsvStringSerializer());

        /// <summary>
        /// Falls back to defaultValue when the key is missing or appSettings is null. If the result
        /// is an EncryptedBase still flagged as encrypted, Decrypt is called on that instance
        /// before returning it, and that instance can be the defaultValue object itself.
        /// </summary>
        public static T getSetting<T>(this XElement appSettings, string name, T defaultValue) where T : class
        {
            T item = appSettings.getSetting<T>(name);
            if (item == null)
                item = defaultValue;

            var encBase = item as EncryptedBase;
            if (encBase?.IsEncrypted == true)
                encBase.Decrypt();
                
            return item;
        }

        /// <summary>
        /// Takes the first &lt;add&gt; child whose key attribute equals name (ordinal,
        /// case-sensitive) and deserializes its value attribute from JSV into T, so with duplicate
        /// keys the earliest one wins. A null appSettings or no matching entry gives default(T).
        /// </summary>
        public static T getSetting<T>(this XElement appSettings, string name)
        {
            if (appSettings == null)
                return default(T);

            var pair = appSettings.Elements("add")
                .FirstOrDefault(e => e.GetAttribute("key") == name);

            if (pair != null)
            {
                var value = pair.GetAttribute("value");
                // JSV text for simple types is the plain value; for example, value="42" read as
                // int gives 42.
                return JsvSerializer.Value.DeserializeFromString<T>(value);
            }

            return default(T);
        }

        /// <summary>
        /// Upsert: the first &lt;add&gt; with this key is updated, or a new one is appended at the
        /// end of appSettings, and its value is always replaced with the JSV form of item. Unlike
        /// getSetting, appSettings must not be null here.
        /// </summary>
        public static void saveSetting<T>(this XElement appSettings, string key, T item)
        {
            var appEntry = appSettings.Elements("add").FirstOrDefault(e => e.GetAttribute("key") == key);

            if (appEntry == null)
            {
                appEntry = new XElement("add");
                appEntry.SetAttributeValue("key", key);
                appSettings.Add(appEntry);
            }

            appEntry.SetAttributeValue("value", JsvSerializer.Value.SerializeToString(item));
        }

        /// <summary>
        /// Two word characters, an underscore or hyphen, then two more, as in "de_CH" or "en-US".
        /// The pattern is not anchored, so a longer name containing such a run also matches and is
        /// returned whole.
        /// </summary>
        private static readonly Regex s_cultureRegex = new Regex(@"\w{2}(_|-)\w{2}");

        /// <summary>
        /// Delegates to the file's directory; a null file, or a file with no directory, yields
        /// null.
        /// </summary>
        public static string GetCultureFromPath(this IVirtualFile virtualFile)
        {
            return virtualFile?.Directory.GetCultureFromPath();
        }

        /// <summary>
        /// Walks up from this directory and returns the first name matching the culture pattern,
        /// with underscores turned into hyphens. For a directory chain templates/de_CH/mail, "mail"
        /// fails, its parent "de_CH" matches, and the result is "de-CH". The walk stops with null
        /// at a blank name or when no ancestor matches.
        /// </summary>
        public static string GetCultureFromPath(this IVirtualDirectory virtualDir)
        {
            if (virtualDir == null || String.IsNullOrWhiteSpace(virtualDir.Name))
                return null;

            if (s_cultureRegex.IsMatch(virtualDir.Name))
                return virtualDir.Name.Replace("_", "-");

            if (virtualDir.ParentDirectory != null)
                return virtualDir.ParentDirectory.GetCultureFromPath();

            return null;
        }

        /// <summary>
        /// Turns an unknown group/name/type into false instead of a KeyNotFoundException. It also
        /// returns false when the template exists but its Statement is empty or whitespace. Other
        /// exceptions still propagate, and sqlCommand is null whenever false is returned.
        /// </summary>
        public static bool TryGetSqlTemplate(this ISqlTemplateRepository sqlTemplateRepository, string statementGroup, string statementName, SqlCommandType commandType, out SqlCommand sqlCommand)
        {
            try
            {
                var res = sqlTemplateRepository.GetQuery(statementGroup, statementName, commandType);

                if (!string.IsNullOrWhiteSpace(res.Statement))
                {
                    sqlCommand = res;
                    return true;
                }

                sqlCommand = null;
                return false;
            }
            catch (KeyNotFoundException)
            {
                sqlCommand = null;
                return false;
            }
        }

        /// <summary>
        /// Starts with the template's own Path, added without any existence check. Then, for each
        /// attachment template, it adds the attachment file's full path when withAttachments is set
        /// and the full paths of its PDF manipulation files when withPdfManipulations is set. Blank
        /// paths and files that don't exist on disk are skipped. Relative paths resolve against the
        /// current directory through FileInfo, and a null container gives an empty list.
        /// </summary>
        public static List<string> getPaths(this EmailTemplateContainer templateContainer, bool withAttachments = true, bool withPdfManipulations = true)
        {
            var result = new List<string>();
            if (templateContainer != null)
            {
                result.Add(templateContainer.Path);
                if ((templateContainer.RawTemplate != null) && (templateContainer.RawTemplate.AttachmentsTemplates.NotNullOrEmpty()))
                {
                    foreach (AttachmentTemplate attachmentTemplate in templateContainer.RawTemplate.AttachmentsTemplates)
                    {
                        if (withAttachments && (!attachmentTemplate.Path.IsNullOrEmptyAfterTrim()))
                        {
                            var attachmentFileInfo = new FileInfo(attachmentTemplate.Path);
                            if ((attachmentFileInfo != null) && (attachmentFileInfo.Exists))
                                result.Add(attachmentFileInfo.FullName);
                        }

                        if (withPdfManipulations && (attachmentTemplate.PdfManipulations.NotNullOrEmpty()))
                        {
                            foreach (PdfManipulation pdfManipulation in attachmentTemplate.PdfManipulations)
                            {
                                if (!pdfManipulation.Path.IsNullOrEmptyAfterTrim())
                                {
                                    var imageFileInfo = new FileInfo(pdfManipulation.Path);
                                    if ((imageFileInfo != null) && (imageFileInfo.Exists))
                                        result.Add(imageFileInfo.FullName);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies three fields from ExportOptions and six from BookingOptions into a fresh options
        /// object; Settings and both option groups must be non-null.
        /// </summary>
        public static CourseStatusProcessingOptions GetStatusProcessingOptions(this IConfigurationManager configurationManager)
        {
            var settings = configurationManager.Settings;
            return new CourseStatusProcessingOptions
            {
                DefaultBookingState = settings.ExportOptions.DefaultBookingState,
                DefaultFewSeatsLeftThreshold = settings.ExportOptions.DefaultFewSeatsLeftThreshold,
                DefaultStateAfterRegistrationDeadline = settings.ExportOptions.DefaultStateAfterRegistrationDeadline,
                DisableWaitingList = settings.BookingOptions.DisableWaitingList,
                DisableWaitingListForStartedCourses = settings.BookingOptions.DisableWaitingListForStartedCourses,
                IgnoreRegistrationDeadlines = settings.BookingOptions.IgnoreRegistrationDeadlines,
                LockStartedCourses = settings.BookingOptions.LockStartedCourses,
                WaitingListDoesNotBlockFreeSeats = settings.BookingOptions.WaitingListDoesNotBlockFreeSeats,
                WaitingListOverBookingPeriodExpiredError = settings.BookingOptions.WaitingListOverBookingPeriodExpiredError
            };
        }

        public static CourseStatusProcessingOptions MergeNonEmptyOptions(this CourseStatusProcessingOptions defaultOptions, CourseStatusProcessingOptions other)
        {
            // PopulateWithNonDefaultValues copies every property of other that isn't its type's
            // default onto defaultOptions and returns defaultOptions, so that object is changed in
            // place. A false or null in other never overrides the value already in defaultOptions.
            return AutoMappingUtils.PopulateWithNonDefaultValues(defaultOptions, other);
        }

        /// <summary>
        /// Creates the list if needed and appends each standard bulk-mail job that isn't already
        /// present. Every added job is disabled, so enabling stays a manual step, and a second call
        /// adds nothing new. Feedback and reminder jobs are detected by a substring of
        /// MailTemplate, and the rest by an exact case-insensitive SqlTemplate. Existing entries
        /// need non-null values in the field being checked.
        /// </summary>
        public static void AddDefaultBulkMailJobs(this NotificationOptions notificationOptions)
        {
            if (notificationOptions == null)
                throw new ArgumentNullException(nameof(notificationOptions));

            if (notificationOptions.BulkNotifications == null)
                notificationOptions.BulkNotifications = new List<SendBulkMails>();

            var bulkMails = notificationOptions.BulkNotifications;

            // An existing job whose template contains "Feedback" suppresses both feedback jobs,
            // since they are added as a pair.
            if (!bulkMails.Any(x => x.MailTemplate.IndexOf("Feedback", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                bulkMails.Add(new SendBulkMails
                {
                    Enabled = false,
                    NoBulkLog = false,
                    Limit = 10,
                    Name = "Feedback(Anfrage)",
                    SqlTemplate = "Feedback",
                    MailTemplate = "bulk_feedback_request_001.tmpl"
                });

                bulkMails.Add(new SendBulkMails
                {
                    Enabled = false,
                    NoBulkLog = false,
                    Limit = 10,
                    Name = "Feedback(Auswertung)",
                    SqlTemplate = "FeedbackAnalysis001",
                    MailTemplate = "bulk_feedback_results_001.tmpl"
                });
            }

            // The substring also matches "bulk_reminder_online.tmpl". A list holding only the
            // online-reminder job therefore gets no plain reminder added, while on an empty list
            // this check runs first and both are added.
            if (!bulkMails.Any(x => x.MailTemplate.IndexOf("Reminder", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                bulkMails.Add(new SendBulkMails
                {
                    Enabled = false,
                    NoBulkLog = false,
                    Limit = 10,
                    Name = "Reminder",
                    SqlTemplate = "Reminder",
                    MailTemplate = "bulk_reminder_zurp.tmpl"
                });
            }

            // Either the V2 name or the older SqlTemplate name counts as present; only V2 is ever
            // added.
            if (!bulkMails.Any(x => x.SqlTemplate.IsIn(StringComparer.OrdinalIgnoreCase, "RegisterToSubsequentCourseV2", "RegisterToSubsequentCourse")))
            {
                bulkMails.Add(new SendBulkMails
                {
                    Enabled = false,
                    NoBulkLog = false,
                    Limit = 10,
                    Name = "Wiederanmeldung(RegisterToSubsequentCourse)",
                    SqlTemplate = "RegisterToSubsequentCourseV2",
                    MailTemplate = "bulk_register_subsequent_course.tmpl"
                });
            }

            if (!bulkMails.Any(x => x.SqlTemplate.Equals("ReminderOnline", StringComparison.OrdinalIgnoreCase)))
            {
                bulkMails.Add(new SendBulkMails
                {
                    Enabled = false,
                    NoBulkLog = false,
                    Limit = 10,
                    Name = "Erinnerung Online Kurse",
                    SqlTemplate = "ReminderOnline",
                    MailTemplate = "bulk_reminder_online.tmpl"
                });
            }

            if (!bulkMails.Any(x => x.SqlTemplate.Equals("LecturerContractReleased", StringComparison.OrdinalIgnoreCase)))
            {
                bulkMails.Add(new SendBulkMails
                {
                    Enabled = false,
                    NoBulkLog = false,
                    Limit = 1000,
                    Name = "Vertrag Portal",
                    SqlTemplate = "LecturerContractReleased",
                    MailTemplate = "bulk_lecturer_contract_released.tmpl"
                });
            }

            // Push jobs use a much higher limit and NoBulkLog set to true, unlike the jobs above.
            if (!bulkMails.Any(x => x.SqlTemplate.Equals("PushByCourseLecturer", StringComparison.OrdinalIgnoreCase)))
            {
                bulkMails.Add(new SendBulkMails
                {
                    Enabled = false,
                    NoBulkLog = true,
                    Limit = 5000,
                    Name = "PushByCourseLecturer",
                    SqlTemplate = "PushByCourseLecturer",
                    MailTemplate = "bulk_push_by_course_lecturer.tmpl"
                });
            }

            if (!bulkMails.Any(x => x.SqlTemplate.Equals("PushByCourseDate", StringComparison.OrdinalIgnoreCase)))
            {
                bulkMails.Add(new SendBulkMails
                {
                    Enabled = false,
                    NoBulkLog = true,
                    Limit = 5000,
                    Name = "PushByCourseDate",
                    SqlTemplate = "PushByCourseDate",
                    MailTemplate = "bulk_push_by_course_date.tmpl"
                });
            }

            // The last-minute online-access job is added only while this option is on; switching
            // it off later does not remove an existing entry.
            if (notificationOptions.SendOnlineAccessDataLastMinute)
            {
                if (!bulkMails.Any(x => x.SqlTemplate.Equals("OnlineAccess", StringComparison.OrdinalIgnoreCase)))
                {
                    bulkMails.Add(new SendBulkMails
                    {
                        Enabled = false,
                        NoBulkLog = false,
                        Limit = 1,
                        Name = "Zugangsdaten Online-Kurse (Last-Minute)",
                        Description = "--Nur für interne Nutzung!-- (Zugangsdaten bei Last-Minute-Buchung)",
                        SqlTemplate = "OnlineAccess",
                        MailTemplate = "bulk_reminder_online.tmpl"
                    });
                }
            }
        }

        /// <summary>
        /// Result holder for GetLogLevels: the log4net root priority text and whether the ListLabel
        /// debug entry is enabled.
        /// </summary>
        public class LogLevelInfos
        {
            public string LogLevelRoot { get; set; }
            public bool CombitLogEnabled { get; set; }
        }

        // Änderungen am Loglevel werden neu ab dem nächsten Neustart von cyvivan.Connect Server aktiv
        public static LogLevelInfos GetLogLevels()
        {
            // The file name is relative, so it resolves against the process's current directory,
            // and the file is reloaded on every call. The root priority element and its value
            // attribute must exist, or reading Value throws; the debug entry may be missing.
            var xdoc = XDocument.Load("cyvivan.Connect.exe.config");
            return new LogLevelInfos
            {
                LogLevelRoot = xdoc.XPathSelectElement("/configuration/log4net/root/priority").Attribute("value")
                    .Value,
                CombitLogEnabled =
                    (xdoc.XPathSelectElement("/configuration/appSettings/add[@key='ListLabel EnableDebug']")
                        ?.Attribute("value")?.Value).ToBoolean()
            };
        }

        /// <summary>
        /// Loads the same file, overwrites the log4net root priority, and creates the debug
        /// appSettings entry and its value attribute if absent. It then stores 1 or 0 and saves the
        /// whole document back. When the entry is missing, /configuration/appSettings must exist so
        /// the new element can be attached.
        /// </summary>
        public static void SetRootLogLevel(string level, bool enableListLabelLog)
        {
            var xdoc = XDocument.Load("cyvivan.Connect.exe.config");
            var node = xdoc.XPathSelectElement("/configuration/log4net/root/priority").Attribute("value");
            node.SetValue(level);

            // Den log-Level für combit LL über während der Entwicklung und für Problemanalysen aktiviert
            var logEnableNode = xdoc.XPathSelectElement("/configuration/appSettings/add[@key='ListLabel EnableDebug']");
            if (logEnableNode == null)
            {
                logEnableNode = new XElement("add");
                logEnableNode.Add(new XAttribute("key", "ListLabel EnableDebug"));
                xdoc.XPathSelectElement("/configuration/appSettings").Add(logEnableNode);
            }

            var att = logEnableNode.Attribute("value");
            if (att == null)
            {
                att = new XAttribute("value", "0");
                logEnableNode.Add(att);
            }

            if (enableListLabelLog)
                att.SetValue(1);
            else
                att.SetValue(0);

            xdoc.Save("cyvivan.Connect.exe.config");
        }

        /// <summary>
        /// Both fixes are applied and the file is saved only if either reported a change; the
        /// return value says whether it was saved. The |= operator, unlike ||, still runs the
        /// second fix when the first already changed something.
        /// </summary>
        public static bool UpgradeAppConfig(this string configPath, string targetFramework = ".NETFramework,Version=v4.7.2")
        {
            var res = false;
            var xdoc = XDocument.Load(configPath);

            res |= EnsureNetStartupVersion(targetFramework, xdoc);
            res |= EnsureAssemblyBindings(xdoc);

            if (res)
                xdoc.Save(configPath);

            return res;
        }

        /// <summary>
        /// Only an existing supportedRuntime element with version v4.0 is touched; without it
        /// nothing is added and false is returned. A missing sku is added, and a sku that differs
        /// case-insensitively from targetFramework is overwritten; both cases return true.
        /// </summary>
        private static bool EnsureNetStartupVersion(string targetFramework, XDocument xdoc)
        {
            var sr = xdoc.XPathSelectElement("/configuration/startup/supportedRuntime[@version='v4.0']");

            if (sr != null)
            {
                var skuAtt = sr.Attribute("sku");
                if (skuAtt == null)
                {
                    skuAtt = new XAttribute("sku", targetFramework);
                    sr.Add(skuAtt);
                    return true;
                }

                if (!targetFramework.Equals(skuAtt.Value, StringComparison.OrdinalIgnoreCase))
                {
                    skuAtt.SetValue(targetFramework);
                    return true;
                }
            }

            return false;
        }

        private static bool EnsureAssemblyBindings(XDocument xdoc)
        {
            var res = false;
            // Binding elements live in this XML namespace, so every lookup must be qualified with
            // it. Only the first assemblyBinding element is used, and nothing is created when none
            // exists.
            var ns = (XNamespace)"urn:schemas-microsoft-com:asm.v1";
            var bindings = xdoc.Descendants(ns + "assemblyBinding").FirstOrDefault();

            if (bindings != null)
            {
                // Each call adds or corrects one redirect, and ORing the results makes any single
                // change trigger the save.
                res |= UpsertAssemblyBinding(ns, bindings, "System.Threading.Tasks.Extensions", "cc7b13ffcd2ddd51", "0.0.0.0-4.2.0.1", "4.2.0.1");
                res |= UpsertAssemblyBinding(ns, bindings, "log4net", "669e0ddf0bb1aa2a", "0.0.0.0-2.0.14.0", "2.0.14.0");
                res |= UpsertAssemblyBinding(ns, bindings, "System.Runtime.CompilerServices.Unsafe", "b03f5f7f11d50a3a", "0.0.0.0-5.0.0.0", "5.0.0.0");
            }

            return res;
        }

        /// <summary>
        /// Finds the identity by name anywhere under the binding element. If none exists, a
        /// dependentAssembly holding the identity and a redirect is built and appended, returning
        /// true. Otherwise the publicKeyToken and the redirect's oldVersion and newVersion are
        /// compared, and any that exist are overwritten when one of them differs.
        /// </summary>
        private static bool UpsertAssemblyBinding(XNamespace ns, XElement bindingsElement, string assemblyName, string publicKeyToken, string oldVersion, string newVersion)
        {
            var identityElement = bindingsElement.Descendants(ns + "assemblyIdentity").FirstOrDefault(x => x.Attribute("name")?.Value == assemblyName);

            if (identityElement == null)
            {
                identityElement = XElement.Parse($"<dependentAssembly><assemblyIdentity name=\"{assemblyName}\" publicKeyToken=\"{publicKeyToken}\" culture=\"neutral\" /><bindingRedirect oldVersion=\"{oldVersion}\" newVersion=\"{newVersion}\" /></dependentAssembly>");

                // XElement.Parse yields elements in no namespace. Moving each into ns lets later
                // Descendants(ns + …) lookups find them and keeps the saved XML from carrying an
                // empty xmlns.
                foreach (var element in identityElement.DescendantsAndSelf())
                    element.Name = ns + element.Name.LocalName;

                bindingsElement.Add(identityElement);

                return true;
            }

            // The redirect is taken as the first sibling after assemblyIdentity, so
            // bindingRedirect has to directly follow it.
            var redirectElement = identityElement.ElementsAfterSelf().FirstOrDefault();
            var res = false;

            if ((identityElement?.Attribute("publicKeyToken")?.Value != publicKeyToken) ||
                (redirectElement?.Attribute("oldVersion")?.Value != oldVersion) ||
                (redirectElement?.Attribute("newVersion")?.Value != newVersion))
            {
                res = true;
                identityElement?.Attribute("publicKeyToken")?.SetValue(publicKeyToken);
                redirectElement?.Attribute("oldVersion")?.SetValue(oldVersion);
                redirectElement?.Attribute("newVersion")?.SetValue(newVersion);
            }

            return res;
        }

        /// <summary>
        /// Succeeds only when TargetSystemOptions.UserId parses as a positive int; for example "17"
        /// gives 17 and true. A null manager, missing settings, empty or non-numeric text, or "0"
        /// gives false with logId 0.
        /// </summary>
        public static bool TryGetLissyUserId(this IConfigurationManager cm, out int logId)
        {
            if (string.IsNullOrEmpty(cm?.Settings?.TargetSystemOptions?.UserId))
            {
                logId = 0;
                return false;
            }

            if (int.TryParse(cm.Settings.TargetSystemOptions.UserId, out int x) && x > 0)
            {
                logId = x;
                return true;
            }

            logId = 0;
            return false;
        }

        /// <summary>
        /// Same check as TryGetLissyUserId, returning null instead of false.
        /// </summary>
        public static int? GetLissyUserId(this IConfigurationManager cm)
        {
            return cm.TryGetLissyUserId(out int userId)
                ? (int?)userId
                : null;
        }

        /// <summary>
        /// Each field tolerates a null manager or missing settings: TargetSystem becomes "",
        /// TemplateHints an empty set, and coupon mode false, while ActionUrls may be null. Hint
        /// values are deduplicated case-insensitively.
        /// </summary>
        public static MailSettings CreateMailSettings(this IConfigurationManager cm)
        {
            return new MailSettings
            {
                ActionUrls         = cm?.Settings?.ActionUrls,
                TargetSystem       = cm?.Settings?.TargetSystemOptions?.TargetType.ToString() ?? string.Empty,
                TemplateHints      = cm?.Settings?.NotificationOptions?.MailTemplateHints?.Select(x => x.Value).ToHashSet(StringComparer.OrdinalIgnoreCase) ?? new HashSet<string>(),
                SendCouponsInSeparateMail = cm?.Settings?.NotificationOptions?.CouponDeliveryMode == CouponDeliveryMode.SeperateMailPerCoupon,
            };
        }
    }
}
