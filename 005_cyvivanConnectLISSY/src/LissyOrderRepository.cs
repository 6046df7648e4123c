/*
 * Loads registrations (ANMELDUNG rows joined to their ADRESSEN id) through OrmLite and turns them
 * into offline virtual orders for the shared order repository base. The access-code lookup first
 * finds the configured code column in the booking dynamic-data metadata, then queries either that
 * static column or the ZUSATZFELD_VALUES table. A virtual order is built in three steps: the row
 * becomes an attendee summary, order details are derived from it, and the order is assembled with
 * globalized ids. Protocols are written as one OLE entry per registration when the tenant's
 * directory exists, and cancellation terms start at mode None before an optional compiled script
 * adjusts each order detail.
 */
using ServiceStack;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceInterface.Localization;
using static cyvivan.Connect.ServiceInterface.ScriptHelper;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class LissyOrderRepository : OrmLiteOrderRepositoryBase<AnmeldungPlusAdressenIdReadonly>
    {
        public ITaxRateRepository TaxRateRepository { get; set; }

        protected override AnmeldungPlusAdressenIdReadonly LoadRegistrationByAccessCode(IOrmLiteDbContext dbContext, string accessCode)
        {
            // The field holding access codes comes from the booking options, and "feld1" is used
            // when that setting gives no value.
            string codeColumnName = ConfigurationManager.Settings.BookingOptions.GenerateAccessCodeFieldname.WithDefault("feld1");
            // A column matches when it belongs to ANMELDUNG and its Name equals the configured
            // field, or when its Key equals it; comparisons ignore case, and the first match in
            // metadata order wins.
            var dynDataColumn = ConfigurationManager.Shared.GetDynamicDataMeta(DynamicDataArea.Booking).FirstOrDefault(c => ("ANMELDUNG".EqualsIgnoreCase(c.TableName) && codeColumnName.EqualsIgnoreCase(c.Name)) || codeColumnName.EqualsIgnoreCase(c.Key));
            if (dynDataColumn == null)
            {
                // Failing here, before any SQL runs, turns a wrong setting into a configuration
                // error instead of an ordinary not-found result.
                throw new BadConfigException("Bad configuration. Column to store access code (" + codeColumnName + ") could not be found.");
            }

            // Because of "top 1" and the inner join, a registration whose TEILN_ID has no ADRESSEN
            // row is never returned, and when a code occurs more than once only one row comes
            // back.
            string sql = "select top 1 ANMELDUNG.*, ADRESSEN.ADRESSEN_ID from ANMELDUNG inner join ADRESSEN on ANMELDUNG.TEILN_ID = ADRESSEN.TEILN_ID ";
            // Static columns are compared directly, with table and column names placed in
            // brackets; other fields are matched in ZUSATZFELD_VALUES by mask id, key,
            // registration id (sid) and value. Only MskId is formatted into the SQL text, while
            // the code and key go in as parameters.
            if (dynDataColumn.Static)
                sql += "where [" + dynDataColumn.TableName + "].[" + dynDataColumn.ColumnName + "] = @accessCode";
            else
                sql += string.Format("where exists (select * from ZUSATZFELD_VALUES v where v.[MSK_ID] = {0} and v.[KEY] = @key and v.sid = ANMELDUNG.ANMELD_ID and v.[VALUE] = @accessCode)", dynDataColumn.MskId);

            // The anonymous object supplies both @accessCode and @key, and the static branch
            // simply never refers to @key.
            AnmeldungPlusAdressenIdReadonly reg = dbContext.Connection.Select<AnmeldungPlusAdressenIdReadonly>(sql, new { accessCode, key = dynDataColumn.Key }).FirstOrDefault();
            if (reg == null)
            {
                throw new NotFoundException(Booking.AccessCodeNotFound.Fmt(accessCode));
            }
            return reg;
        }

        public override bool CanAccessRegistration(IOrmLiteDbContext dbContext, GlobalId userAccountId, int registrationId)
        {
            // Finds the caller's participant number by loading their ADRESSEN row through the
            // local part of the global account id.
            var teilnId = dbContext.Connection.SingleById<ADRESSEN>(userAccountId.LocalId).TEILN_ID;
            // Access is granted when the registration belongs to that participant or names the
            // account as invoice recipient; for example, account 42 with TEILN_ID 7 may open a
            // registration with TEILN_ID 7 or with RECHNUNG_ID 42.
            return dbContext.Connection.Exists<ANMELDUNG>(anm => anm.Id == registrationId && (anm.TEILN_ID == teilnId || anm.RECHNUNG_ID == userAccountId.LocalId.ToInt()));
        }

        protected override void OnSaveProtocol(IOrmLiteDbContext dbContext, InternalOrder order, string path, string message)
        {
            string oleDirUnc = TenantMappingPathHelper.GetLissyOleDirUnc(TenantMappingRepository, dbContext, ConfigurationManager);
            // A missing or unreachable directory only logs a warning, so saving the order itself
            // is not interrupted.
            if (Directory.Exists(oleDirUnc))
            {
                foreach (var regInfo in order.GetInternalRegistrationInfos().Where(x => !x.InternalRegistrationId.IsNullOrEmpty()))
                {
                    int anmeldId = regInfo.InternalRegistrationId.ToInt();
                    // Ids that convert to zero or less get no OLE entry.
                    if (anmeldId>0)
                    {
                        // Every entry is recorded under the configured LISSY user id, and the last
                        // two arguments are passed as null.
                        OleDirExtensions.CreateOle(dbContext, anmeldId, message, path, oleDirUnc, ConfigurationManager.GetLissyUserId(), null, null);
                    }
                }
            }
            else
            {
                log.Warn("Cannot save Order Protocol to " + oleDirUnc);
            }
        }

        protected override InternalOrder CreateVirtualOrder(IOrmLiteDbContext dbContext, long internalRegistrationId)
        {
            // The id filter is part of the join condition, so a registration without a matching
            // ADRESSEN row yields no result and leads to the NotFoundException below.
            var query = dbContext.Connection.From<ANMELDUNG>()
                .Join<ADRESSEN>((anm, ad) => anm.TEILN_ID == ad.TEILN_ID && anm.Id == ((int)internalRegistrationId));

            var anm = dbContext.Connection.Select<AnmeldungPlusAdressenIdReadonly>(query).FirstOrDefault();
            if (anm == null)
            {
                throw new NotFoundException($"Could not retrieve registration data for id={internalRegistrationId}");
            }
            return MapToVirtualOrder(dbContext, anm);
        }

        protected override InternalOrder MapToVirtualOrder(IOrmLiteDbContext dbContext, AnmeldungPlusAdressenIdReadonly anmeldung)
        {
            var att = MapToAttendeeSummary(anmeldung);
            var od = CreateVirtualOrderDetails(att.CourseId, att);
            return CreateVirtualOrder(od, att);
        }

        protected override InternalOrder CreateVirtualOrder(InternalOrderDetail od, AttendeeSummary att)
        {
            // With no stored order id, one is built as an offline-cart global id from person and
            // registration id; person "12" with registration 345 gives the local part "12-345".
            // Billing falls back to the person when no recipient is set.
            return new InternalOrder
            {
                UserAccountId = State.GlobalizePersonId(att.PersonId),
                OrderId = att.OrderId ?? new GlobalId(State.VendorId, GlobalId.CartOfflineType, $"{att.PersonId}-{att.InternalId}").ToString(),
                Culture = "de-DE",
                Tan = "OFFLINE-> " + att.InvoiceNumber,
                BillToAddressId = State.GlobalizePersonId(StringHelper.WithDefault(att.BillingRecipientId, att.PersonId)),
                OrderDate = att.RegistrationDate,
                OrderDetails = new List<InternalOrderDetail> { od },
                PaymentDetails = new PaymentDetails
                {
                    PaymentMethod = Extensions.ToPaymentMethod(att.PaymentMethod, null),
                    BankAccountId = att.BankAccountId
                }
            };
        }

        private static AttendeeSummary MapToAttendeeSummary(AnmeldungPlusAdressenIdReadonly anm)
        {
            // A null STATUS maps to the default registration level; a null RECHNUNG_ID is read as
            // 0 and handed to WithDefault together with the address id as the fallback recipient.
            return new AttendeeSummary
            {
                CourseId = anm.KURS_ID.ToString(),
                InternalId = anm.Id,
                InvoiceNumber = anm.KASSENZEICHEN,
                PersonId = anm.AdressenId.ToString(),
                RegistrationDate = anm.DATUM,
                RegistrationLevel = anm.STATUS == null ? default(RegistrationLevel) : Extensions.ToRegistrationLevel(anm.STATUS, null, false),
                RegularFee = anm.SOLL,
                DiscountId = anm.ERMGRUPPE,
                PaymentMethod = anm.ZAHLFORM,
                BillingRecipientId = StringHelper.WithDefault(anm.RECHNUNG_ID.GetValueOrDefault(), anm.AdressenId).ToString(),
                BankAccountId = anm.KONTO_ID?.ToString()
            };
        }

        private DynamicDataMetaData<int> GetDynamicFieldsMetaData()
        {
            // Describes how booking fields are read and written for one registration id: {0} and
            // {1} in the select take the column list and joins, ANMELDUNG rows are updated by
            // ANMELD_ID, ZUSATZ_TEXT rows by SID, both under the ANMELDUNG mask, and ids are
            // passed through unchanged.
            var metaData = new DynamicDataMetaData<int>();
            metaData.Area = DynamicDataArea.Booking;
            metaData.Columns = ConfigurationManager.Shared
                .GetDynamicDataMeta(DynamicDataArea.Booking)
                .Where(x => x.TableName.In(StringComparison.CurrentCultureIgnoreCase, "ADRESSEN"))
                .ToArray();
            metaData.SqlSelect = "select {0} from [ANMELDUNG]  {1} where [ANMELDUNG].[ANMELD_ID] = @id";
            metaData.SqlDynamicFieldsJoinColumn = "[ANMELDUNG].[ANMELD_ID]";
            metaData.GetIdValue = id => id;
            metaData.Tables = new List<DynamicDataTableMetaData<int>>
            {
                new DynamicDataTableMetaData<int>
                {
                    TableName = "ANMELDUNG",
                    MskId = Constants.Mask.ANMELDUNG,
                    SqlUpdateWhere = "[ANMELD_ID] = @id",
                    GetIdValue = id => id
                },
                new DynamicDataTableMetaData<int>
                {
                    TableName = "ZUSATZ_TEXT",
                    MskId = Constants.Mask.ANMELDUNG,
                    SqlJoinColumnLongStaticFields = "[ANMELDUNG].[ANMELD_ID]",
                    SqlUpdateWhere = "[SID] = @id",
                    GetIdValue = id => id
                }
            };
            return metaData;
        }

        public override void LoadCancellationTerms(IOrmLiteDbContext dbContext, List<InternalOrder> orders)
        {
            if (orders.IsNullOrEmpty())
            {
                return;
            }
            // Orders that carry no internal registration ids at all also end the method without
            // touching any detail.
            if (orders.GetInternalRegistrationInfos().Select(x => x.InternalRegistrationId).ToArray().IsNullOrEmpty())
            {
                return;
            }

            foreach (var order in orders)
            {
                if (!order.OrderDetails.IsNullOrEmpty())
                {
                    foreach (var orderDetail in order.OrderDetails)
                    {
                        LoadCancellationTerms(dbContext, order, orderDetail);
                    }
                }
            }
        }

        private void LoadCancellationTerms(IOrmLiteDbContext dbContext, InternalOrder order, InternalOrderDetail orderDetail)
        {
            var anmeld_ids = orderDetail.Attendants.GetInternalIds().ToList();
            var isWaitingList = true;

            //<!Cancellation terms
            orderDetail.CancellationTerms = new OrderDetailCancellationTerms { CancellationMode = CancellationMode.None };
            // Each detail receives a new terms object in mode None; when the
            // "05-CancellationTerms" script is not available, that value stays, otherwise the
            // script may change it per order detail.
            var scriptHelper = ConfigurationManager.GetCompiledScript<ICustomCancellationTermsProcessor>("05-CancellationTerms");
            if (scriptHelper != null)
            {
                scriptHelper.ProcessOrderDetail(order, orderDetail, isWaitingList);
            }
        }
    }
}
