/*
 * Inserts one row per call through a database context created and disposed for that call. Each row
 * is stamped with local time and the caller taken from the request's session.
 */
using System;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>Stores requests with their responses as RequestLog rows (table ITEM_REQUESTLOGS).</summary>
    public class RequestLogger : IRequestLogger
    {
        private readonly IDbContextFactory _dbContextFactory;

        public RequestLogger(IDbContextFactory dbContextFactory)
        {
            _dbContextFactory = dbContextFactory;
        }

        public void Log(object requestDto, object responseDto, bool isError)
        {
            var session = (requestDto as IAuthenticatedRequest).ToSession();
            using (var dbContext = _dbContextFactory.CreateDbContext(true))
            {
                dbContext.Connection.Insert(new RequestLog
                {
                    ProcessedAt = DateTime.Now,
                    SID = session?.UserAccountId.ToString() ?? session?.ClientId,
                    Error = isError,
                    Type = requestDto?.GetType(),
                    Request = requestDto,
                    Response = responseDto,
                });
            }
        }
    }
}
