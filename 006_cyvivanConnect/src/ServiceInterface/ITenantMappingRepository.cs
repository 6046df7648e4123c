/*
 * Declares access to tenant mappings: listing all of them, getting one by client id or by tenant
 * key with a try pattern, and Clear.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface ITenantMappingRepository
    {
        IEnumerable<TenantMapping> GetAll(IOrmLiteDbContext dbContext);
        bool TryGetById(IOrmLiteDbContext dbContext, string clientId, out TenantMapping TenantMapping);
        bool TryGetByTenantKey(IOrmLiteDbContext dbContext, string tenantKey, out TenantMapping tenantMapping);
        void Clear();
    }
}
