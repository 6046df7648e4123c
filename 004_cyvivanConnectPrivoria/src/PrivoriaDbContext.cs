using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    /// <summary>
    /// The database context of a Privoria target (DbContextFactory creates it through the DbContextCreator that
    /// PrivoriaPlugin registers). Besides the OrmLite connection it offers the tables that the attendance and
    /// confirmation queries join; each is read when the property is used and queried in memory.
    /// </summary>
    public class PrivoriaDbContext : DbContext
    {
        public PrivoriaDbContext(OrmLiteConnectionFactory connectionFactory, cyvivanConnectState state, TargetSystemConfig config, bool readOnly = false)
            : base(connectionFactory, state, config, readOnly)
        {
        }

        public IQueryable<ANW> Anw => Table<ANW>();
        public IQueryable<PERSON> Person => Table<PERSON>();
        public IQueryable<KURSTERMIN> KursTermin => Table<KURSTERMIN>();
        public IQueryable<KURS> Kurse => Table<KURS>();
        public IQueryable<KURS> Kurs => Table<KURS>();
        public IQueryable<AST> GetAST => Table<AST>();

        private IQueryable<T> Table<T>() => Connection.Select<T>().AsQueryable();
    }

    public static class QueryableExtensions
    {
        /// <summary>
        /// The tables of PrivoriaDbContext are queried in memory, so the list is there at once.
        /// </summary>
        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> query) => Task.FromResult(query.ToList());
    }
}
