/*
 * Manages organization accounts and their web logins on top of the shared account repository,
 * working with address rows (ADRESSEN), communication rows (KOMMUNIKATION) and configurable extra
 * fields. Login lookups go through the base class, and the Organization and Instructor roles are
 * then merged into the result. The read and write hooks load or save the dynamic extra fields
 * using metadata that GetDynamicFieldsMetaData builds fresh on each call. All builds its export
 * list with the same read hook. GetIdByUserName maps an e-mail to an address id and falls back to
 * the secondary e-mail columns.
 */
using weltanex.SqlTranslator;
using ServiceStack;
using ServiceStack.OrmLite;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public class OrganizationRepository : AccountRepositoryBase<Person, OrganizationAccount>, IOrganizationRepository
    {
        /// <summary>
        /// Stores a new login row, then maps it to the WebLogin model. The numeric sid is turned
        /// into a global person id by State.GlobalizePersonId, and MailVerified is false for a
        /// freshly created login.
        /// </summary>
        public WebLogin CreateLogin(IOrmLiteDbContext DbContext, string username, string sid)
        {
            var login = this.createWebLogin(DbContext, username, sid.ToInt());
            return new WebLogin
            {
                Id = login.Id,
                UserName = login.USERNAME,
                UserAccountId = State.GlobalizePersonId(login.SID),
                MailVerified = login.verifiedMail,
            };
        }

        /// <summary>
        /// Builds a WEB_LOGINS row stamped with local time and an unverified mail flag, persists it
        /// with OrmLite Save, and returns that same instance for the caller to map.
        /// </summary>
        private WEB_LOGINS createWebLogin(IOrmLiteDbContext dbContext, string userName, int sid)
        {
            userName.ThrowIfNullOrEmpty(nameof(userName));
            sid.ThrowIfNull(nameof(sid));

            var login = new WEB_LOGINS
            {
                USERNAME = userName,
                CREATED_AT = System.DateTime.Now,
                SID = sid,
                verifiedMail = false,
            };

            dbContext.Connection.Save(login);
            return login;
        }

        public override WebLogin GetLoginByUserName(IOrmLiteDbContext dbContext, string userName)
        {
            var login = base.GetLoginByUserName(dbContext, userName);
            // A null login from the base lookup passes through unchanged, because AssertRoles
            // skips null.
            AssertRoles(login, UserAccountRole.Organization, UserAccountRole.Instructor);
            return login;
        }
         
        /// <summary>
        /// Merges the desired roles into the login's role list. A null or empty list is replaced
        /// outright; otherwise each missing role is appended once. For example, [Instructor] merged
        /// with (Organization, Instructor) gives [Instructor, Organization].
        /// </summary>
        static private void AssertRoles(WebLogin login, params UserAccountRole[] desiredRoles)
        {
            if (login != null)
            {
                if (login.Roles.IsNullOrEmpty())
                {
                    login.Roles = desiredRoles.ToList();
                }
                else
                {
                    foreach (var role in desiredRoles)
                    {
                        login.Roles.AddIfNotExists(role);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the matching address id as a string, or null when neither lookup finds an
        /// address. The primary lookup only accepts an address whose e-mail matches and whose
        /// FIRMA_ID is positive.
        /// </summary>
        public string GetIdByUserName(IOrmLiteDbContext DbContext, string username)
        {
            string result = null;

            var address = DbContext.Connection.Single<ADRESSEN>(q =>
                q.EMAIL == username &&
                q.FIRMA_ID > 0);

            if (address == null) // user hat vielleicht keine Firmenzugehörigkeit angegeben ...
            {
                // ... wir schauen im seltenen Fall aber noch in KOMMUNIKATION.EMAIL[2,3] nach:
                var kommunikation = 
                    (from x in DbContext.Connection.Select<KOMMUNIKATION_DATA>(q => q.EMAIL2 == username || q.EMAIL3 == username)
                     select x.SID).ToList();
                
                // FirstOrDefault gives 0 for an empty list, so the check below skips the by-id
                // load when no secondary e-mail matched. Only the first SID is used, and it is
                // read as an ADRESSEN id with no FIRMA_ID check.
                var kommunikationsId = kommunikation.FirstOrDefault();
                if (kommunikationsId > 0) // ... wir merken uns diese Firma dann, falls einer existiert ;-)
                    address = DbContext.Connection.SingleById<ADRESSEN>(kommunikationsId);
            }
            if (address != null)
            {
                result = address.Id.ToString();
            }

            return result;
        }

        public OrganizationAccount GetOrganizationAccountById(IOrmLiteDbContext DbContext, GlobalId organizationId, string requiredLogin = null)
        {
            return GetAccountById(DbContext, organizationId, requiredLogin);
        }

        /// <summary>
        /// Passes null options, so the base write runs without SetAccountOptions.
        /// </summary>
        public OrganizationAccount SetOrganizationAccount(IOrmLiteDbContext DbContext, OrganizationAccount organizationAccount)
        {
            return SetAccount(DbContext, organizationAccount, null);
        }

        /// <summary>
        /// Only the address row feeds the dynamic-field load; the communication row is not used
        /// here.
        /// </summary>
        protected override void OnPersonRead(IOrmLiteDbContext dbContext, Person person, ADRESSEN ad, KOMMUNIKATION_DATA komm)
        {
            var meta = GetDynamicFieldsMetaData();
            person.DynamicData = dbContext.LoadDynamicData<ADRESSEN>(meta, ad);
        }

        protected override void OnPersonWrite(IOrmLiteDbContext dbContext, Person person, ADRESSEN ad, SetAccountOptions options = null)
        {
            var meta = GetDynamicFieldsMetaData();
            dbContext.SaveDynamicData(person.DynamicData, meta, ad);
        }

        /// <summary>
        /// Verfügbare Unternehmen/Organisationen
        /// </summary>
        public List<Person> All(CourseExportContext exportCtx)
        {
            // When the configured template is blank, the method returns null rather than an empty
            // list.
            var organisationIdSqlCmd = this.ConfigurationManager.SqlTemplates.GetQuery("Organizations", "AllOrganizationIds");
            if (!organisationIdSqlCmd.Statement.IsNullOrEmptyAfterTrim())
            {
                var result = new List<Person>();
                // The evaluated result is spliced as text into the IN clauses of both queries
                // below, so it has to form a valid id list.
                var ids = exportCtx.Variables.Eval(organisationIdSqlCmd.Statement);
                var personen = exportCtx.DbContext.Connection.SqlList<ADRESSEN>(
                    "select * from ADRESSEN where ADRESSEN_ID in (" + ids + ")");
                var kommunikationen = exportCtx.DbContext.Connection.SqlList<KOMMUNIKATION_DATA>(
                    "select * from KOMMUNIKATION where SID in (" + ids + ")");
                // Communication rows are keyed by SID, which is matched against the address id. A
                // person without a matching row gets a null komm from TryGetValue.
                var kommByAdrId = kommunikationen.ToSafeDictionary(x => x.SID);
                foreach (var x in personen)
                {
                    KOMMUNIKATION_DATA komm;
                    kommByAdrId.TryGetValue(x.Id, out komm);

                    var person = ToPerson(x, komm);
                    OnPersonRead(exportCtx.DbContext, person, x, komm);
                    result.Add(person);
                }
                return result;
            }
            return null;
        }

        // Tabellen für Firmenbezogene Zusatzfelder
        private DynamicDataMetaData<ADRESSEN> GetDynamicFieldsMetaData()
        {
            // Columns are taken from the UserAccount area but narrowed to the ADRESSEN and FIRMA
            // masks, while Area is set to Organization. The select reads ADRESSEN left-joined to
            // FIRMA and filters on @id, the address id.
            return new DynamicDataMetaData<ADRESSEN>
            {
                Area = DynamicDataArea.Organization,
                Columns = ConfigurationManager.Shared
                                .GetDynamicDataMeta(DynamicDataArea.UserAccount)
                                .Where(x => x.MskId.IsIn(Constants.Mask.ADRESSEN, Constants.Mask.FIRMA))
                                .ToArray(),
                SqlSelect =
                    "select {0} from [ADRESSEN] " +
                    "left outer join [FIRMA] on [ADRESSEN].[FIRMA_ID] = [FIRMA].[FIRMA_ID] " +
                    "{1} where [ADRESSEN].[ADRESSEN_ID] = @id",
                SqlDynamicFieldsJoinColumn = "[ADRESSEN].[ADRESSEN_ID]",
                GetIdValue = adr => adr.Id,
                Tables = new List<DynamicDataTableMetaData<ADRESSEN>>
                {
                    new DynamicDataTableMetaData<ADRESSEN>
                    {
                        // Each mask has two update targets: its main table and a ZUSATZ_TEXT row
                        // keyed by SID. Address targets use the address id. Company targets use
                        // FIRMA_ID, which becomes 0 when the address has no company.
                        TableName = "ADRESSEN",
                        MskId = Constants.Mask.ADRESSEN,
                        SqlUpdateWhere = "[ADRESSEN_ID] = @id",
                        GetIdValue = adr => adr.Id,
                    },
                    new DynamicDataTableMetaData<ADRESSEN>
                    {
                        TableName = "ZUSATZ_TEXT",
                        MskId = Constants.Mask.ADRESSEN,
                        SqlJoinColumnLongStaticFields = "ADRESSEN.ADRESSEN_ID",
                        SqlUpdateWhere = "[SID] = @id",
                        GetIdValue = adr => adr.Id,
                    },
                    new DynamicDataTableMetaData<ADRESSEN>
                    {
                        TableName = "FIRMA",
                        MskId = Constants.Mask.FIRMA,
                        SqlUpdateWhere = "[FIRMA_ID] = @id",
                        GetIdValue = adr => adr.FIRMA_ID.GetValueOrDefault(0),
                    },
                    new DynamicDataTableMetaData<ADRESSEN>
                    {
                        TableName = "ZUSATZ_TEXT",
                        MskId = Constants.Mask.FIRMA,
                        SqlJoinColumnLongStaticFields = "ADRESSEN.FIRMA_ID",
                        SqlUpdateWhere = "[SID] = @id",
                        GetIdValue = adr => adr.FIRMA_ID.GetValueOrDefault(0),
                    },
                }
            };
        }

    }
}
