/*
 * Looks up a tax rate by id for a given date, with a Clear member alongside.
 */
using System;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface ITaxRateRepository
    {
        void Clear();
        bool TryGetById(IOrmLiteDbContext dbContext, string taxId, DateTime date, out TaxRate result);
    }
}
