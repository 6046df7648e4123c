/*
 * Resolves tenant-specific file directories for the current database session. When multi-tenancy
 * is enabled and the session carries a string tenant key, TryGetTenantMapping looks up that
 * tenant's mapping and each public getter returns the matching field from it. In every other case
 * the getter falls back to a path from the shared settings. Each getter pairs one mapping field
 * with one settings field under NotificationOptions, BookingOptions or LecturerAccountOptions.
 */
using cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public static class TenantMappingPathHelper
    {
        /// <summary>
        /// Returns the corresponding TenantMapping for given DbSession if available, null otherwise
        /// </summary>
        private static bool TryGetTenantMapping(this ITenantMappingRepository tenantRepo, IOrmLiteDbContext dbContext, IConfigurationManager configManager, out TenantMapping tenantMapping)
        {
            // Every condition must hold. A null repository, context or configuration, disabled
            // multi-tenancy or a missing LISSY_MANDANT session variable each skip the lookup and
            // yield no mapping.
            if (tenantRepo != null && configManager != null && configManager.Settings.GlobalOptions.EnableMultiTenancy && dbContext != null && dbContext.TryGetSessionVariable("LISSY_MANDANT", out var systemNameObj))
            {
                // A session value that is not a string falls through to the no-mapping result
                // below.
                if (systemNameObj is string systemName)
                    return tenantRepo.TryGetByTenantKey(dbContext, systemName, out tenantMapping);
            }

            tenantMapping = null;
            return false;
        }

        public static string GetLissyOleDirUnc(this ITenantMappingRepository tenantRepo, IOrmLiteDbContext dbContext, IConfigurationManager configManager)
        {
            // Once a mapping is found, its OleDir is returned as it is, even when null. The
            // settings value is used only when no mapping applies.
            if (TryGetTenantMapping(tenantRepo, dbContext, configManager, out var mapping))
                return mapping.OleDir;
            // The null-conditional chain returns null instead of throwing when the configuration
            // or NotificationOptions is absent.
            return configManager?.Settings?.NotificationOptions?.LissyOleDirUnc;
        }

        public static string GetLLDir(this ITenantMappingRepository tenantRepo, IOrmLiteDbContext dbContext, IConfigurationManager configManager)
        {
            if (TryGetTenantMapping(tenantRepo, dbContext, configManager, out var mapping))
                return mapping.LLDir;
            return configManager?.Settings?.NotificationOptions?.LLDir;
        }

        public static string GetMailArchiveDirectory(this ITenantMappingRepository tenantRepo, IOrmLiteDbContext dbContext, IConfigurationManager configManager)
        {
            if (TryGetTenantMapping(tenantRepo, dbContext, configManager, out var mapping))
                return mapping.MailArchiveDirectory;
            return configManager?.Settings?.NotificationOptions?.MailArchiveDirectory;
        }

        public static string GetOrderArchiveDirectory(this ITenantMappingRepository tenantRepo, IOrmLiteDbContext dbContext, IConfigurationManager configManager)
        {
            if (TryGetTenantMapping(tenantRepo, dbContext, configManager, out var mapping))
                return mapping.OrderArchiveDirectory;
            // Here the fallback reads BookingOptions rather than NotificationOptions, and
            // GetAttachmentDirectory and GetOrderXmlDirectory do the same.
            return configManager?.Settings?.BookingOptions?.OrderArchiveDirectory;
        }

        public static string GetAttachmentDirectory(this ITenantMappingRepository tenantRepo, IOrmLiteDbContext dbContext, IConfigurationManager configManager)
        {
            if (TryGetTenantMapping(tenantRepo, dbContext, configManager, out var mapping))
                return mapping.AttachmentDirectory;
            return configManager?.Settings?.BookingOptions?.AttachmentDirectory;
        }

        public static string GetOrderXmlDirectory(this ITenantMappingRepository tenantRepo, IOrmLiteDbContext dbContext, IConfigurationManager configManager)
        {
            if (TryGetTenantMapping(tenantRepo, dbContext, configManager, out var mapping))
                return mapping.OrderXmlDirectory;
            return configManager?.Settings?.BookingOptions?.OrderXmlDirectory;
        }

        public static string GetDocumentsBasePath(this ITenantMappingRepository tenantRepo, IOrmLiteDbContext dbContext, IConfigurationManager configManager)
        {
            if (TryGetTenantMapping(tenantRepo, dbContext, configManager, out var mapping))
                return mapping.DocumentsBasePath;
            // This is the only getter that falls back to LecturerAccountOptions.
            return configManager?.Settings?.LecturerAccountOptions?.DocumentsBasePath;
        }


    }
}
