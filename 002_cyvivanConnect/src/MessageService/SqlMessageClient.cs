/*
 * A database-table message queue. Publish stores each body either in its own table or as XML in a
 * generic envelope row, then inserts a queue item that points to it. GetMessages claims the due,
 * unacked items for this consumer by stamping them with a fresh GUID, reads them back and turns
 * each into a message whose Options holds the queue item id. Ack, Nack and SendResponse use that
 * id, or the envelope's RecordId, to close, reschedule or answer the item. Each call opens its own
 * connection from the factory and disposes it through the wrapper.
 */
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.Messaging;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Data.Common;
using ServiceStack.Data;
using System.Linq.Expressions;

namespace cyvivan.Connect.MessageService
{
	public class SqlMessageClient : ILocalMessageClient
	{
		/// <summary>
		/// AllowRetrials permits a retry while RetryAttempts is below 3, and GetMessages sets
		/// IsLastAttempt once the stored Attempts reach 3.
		/// </summary>
		public const int MAX_RETRIALS = 3;
		public const int POLLING_INTERVAL = 30000;

		private static readonly ILog s_log = LogManager.GetLogger(typeof(SqlMessageClient));

		/// <summary>
		/// Holds one compiled SingleById delegate per content type, so reflection and compilation
		/// run once per type; GetOrAdd may call the factory more than once under contention, but
		/// either result is equivalent.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, DynamicLookupDelegate> s_cachedSingleByIdDelegates =
		  new ConcurrentDictionary<Type, DynamicLookupDelegate>();

		private readonly Func<WrappedDbConnection> _dbConnectionFactory;
		private readonly cyvivan.Connect.ServiceModel.cyvivanConnectState _state;
		private readonly IConfigurationManager _configManager;
		/// <summary>
		/// Set after the first successful reset pass in GetMessages, so later polls on this
		/// instance skip that reset.
		/// </summary>
		private bool _isInitialized;
		/// <summary>
		/// Publish stamps this value as WS_InstanceId, and GetMessages only claims rows with the
		/// same value.
		/// </summary>
		private readonly int _consumerId;

		/// <summary>
		/// With skipDispose set, a subclass can hand in a connection that outlives each using
		/// block.
		/// </summary>
		protected class WrappedDbConnection : IDisposable
		{
			private readonly bool _skipDispose;
			public WrappedDbConnection(IDbConnection dbConnection, bool skipDispose = false)
			{
				Connection = dbConnection;
				_skipDispose = skipDispose;
			}

			public IDbConnection Connection { get; }

			public void Dispose()
			{
				if (!_skipDispose)
				{
					Connection?.Dispose();
				}
			}
		}

		public SqlMessageClient(IDbConnectionFactory dbConnectionFactory,
								cyvivan.Connect.ServiceModel.cyvivanConnectState state,
								IConfigurationManager configManager)
		: this(() =>
		{
			// Opens a new connection per call; the wrapper disposes it when the using block ends.
			return new WrappedDbConnection(dbConnectionFactory.OpenDbConnection());
		}, state, configManager)
		{}

		protected SqlMessageClient(Func<WrappedDbConnection> connectionFactory,
									cyvivan.Connect.ServiceModel.cyvivanConnectState state,
									IConfigurationManager configManager)
		{
			this._dbConnectionFactory = connectionFactory;
			this._configManager = configManager;
			this._state = state;
			this._consumerId = configManager.Settings.ExportOptions.ExportTarget;
		}

		/// <summary>
		/// Builds (db, id) =&gt; OrmLiteReadApi.SingleById&lt;contentType&gt;(db, id), because the
		/// row type is only known at run time as a Type.
		/// </summary>
		private static DynamicLookupDelegate CreateLookupDelegate(Type contentType)
		{
			var loadSingle = typeof(OrmLiteReadApi)
				.GetMethod(nameof(OrmLiteReadApi.SingleById), new[] { typeof(IDbConnection), typeof(object) })
				.MakeGenericMethod(contentType);
			var dbParam = Expression.Parameter(typeof(IDbConnection), "db");
			var idParam = Expression.Parameter(typeof(object), "id");
			return Expression.Lambda<DynamicLookupDelegate>(
				Expression.Call(null, loadSingle, dbParam, idParam), dbParam, idParam).Compile();
		}


		/// <summary>
		/// Marks messages backed by a SqlGenericMessage envelope; RecordId is the envelope id that
		/// SendResponse writes to.
		/// </summary>
		public class SqlRequestMessage : global::ServiceStack.Messaging.Message
		{
			public int RecordId { get; set; }
			public bool AllowRetrials { get; set; }
		}

		/// <summary>
		/// As an iterator, nothing runs until enumeration starts. The whole batch is collected
		/// first, then yielded, so messages gathered before a failure are still returned.
		/// </summary>
		public IEnumerable<IMessage> GetMessages(CancellationToken token)
		{
			if (_state != null && _state.DatabaseConnected)
			{
				var messages = new List<global::ServiceStack.Messaging.Message>();
				try
				{
					using (var storage = this._dbConnectionFactory())
					{
						var db = storage.Connection;
						var processedByGuid = new Guid();
						// On the first poll, rows that were fetched but never acked and were
						// created in the last 15 days are released. When the mail service is
						// disabled, SendEmail rows are left as they are.
						if (!_isInitialized)
						{
							if (this._configManager.Settings.GlobalOptions.DisableMailService)
							{
								db.UpdateOnly(new SqlMessageQueueItem
								{
									Fetched = false,
									ProcessedBy = (Guid?)null
								}, p => new { p.Fetched, p.ProcessedBy }, x => x.Fetched == true && x.Acked == false && x.CreatedDate >= DateTime.Today.AddDays(-15) && x.ContentType != typeof(SendEmail));
							}
							else
							{
								db.UpdateOnly(new SqlMessageQueueItem
								{
									Fetched = false,
									ProcessedBy = (Guid?)null
								}, p => new { p.Fetched, p.ProcessedBy }, x => x.Fetched == true && x.Acked == false && x.CreatedDate >= DateTime.Today.AddDays(-15));
							}

							this._isInitialized = true;
						}
						// A new GUID per poll identifies this batch. The UPDATE claims rows in one
						// statement, and the SELECT below reads back only rows carrying this GUID.
						processedByGuid = System.Guid.NewGuid();
						if (this._configManager.Settings.GlobalOptions.DisableMailService)
						{
							db.UpdateOnly(new SqlMessageQueueItem
									{
										Fetched = true,
										ProcessedBy = (Guid?)processedByGuid
									},
									p => new { p.Fetched, p.ProcessedBy },
									x => x.Acked == false &&
											x.Fetched == false  &&
											x.WS_InstanceId == _consumerId &&
											x.DueDate <= DateTime.Now &&
											(x.Attempts == null || x.Attempts <= 3) &&
											x.ContentType != typeof(SendEmail));
						}
						else {
							db.UpdateOnly(new SqlMessageQueueItem
									{
										Fetched = true,
										ProcessedBy = (Guid?)processedByGuid
									},
									p => new { p.Fetched, p.ProcessedBy },
									x => x.Acked == false &&
											x.Fetched == false &&
											x.WS_InstanceId == _consumerId &&
											x.DueDate <= DateTime.Now &&
											(x.Attempts == null || x.Attempts <= 3));
						}		
						// Highest Priority comes first, then the earliest DueDate.
						SqlExpression<SqlMessageQueueItem> q = db.From<SqlMessageQueueItem>()
							.Where(x => x.ProcessedBy == processedByGuid)
							.OrderByDescending(x => x.Priority)
							.ThenBy(x => x.DueDate);
	
						List<SqlMessageQueueItem> jobItems = db.Select<SqlMessageQueueItem>(q);

						_state.LastMailCheck = DateTime.Now;
						foreach (var jobItem in jobItems)
						{
							// The cancellation exception is caught and logged by the outer
							// handler. Rows claimed but not yet processed stay marked with this
							// GUID.
							token.ThrowIfCancellationRequested();
							try
							{
								// A null ContentType is treated as a generic envelope.
								if (jobItem.ContentType == null || jobItem.ContentType == typeof(SqlGenericMessage))
								{
									var envelope = db.SingleById<SqlGenericMessage>(jobItem.ContentId);
									var requestBody = XmlExtensions.DeserializeObject(envelope.Request, envelope.RequestType);
									// A body stored in plain form is encrypted and written back as
									// encrypted XML. It is then decrypted in memory, so the
									// handler receives plaintext while the stored copy stays
									// encrypted.
									if (requestBody is IEncrypted encr)
									{
										if (encr.IsEncrypted == false)
										{
											encr.Encrypt();
											envelope.Request = XmlExtensions.SerializeToCdataXml(encr, envelope.RequestType);
											db.UpdateOnly(envelope, p => new
											{
												p.Request
											}, p => p.Id == envelope.Id);
										}
										encr.Decrypt();
									}

									messages.Add(new SqlRequestMessage
									{
										Body = requestBody,
										Id = jobItem.MessageId,
										Options = jobItem.Id,
										RetryAttempts = jobItem.Attempts.GetValueOrDefault(0) - 1,
										CreatedDate = envelope.CreatedAt,
										RecordId = envelope.Id,
										AllowRetrials = envelope.AllowRetrials
									});
								}
								else
								{
									// The body is loaded from its own table through the cached
									// delegate for its ContentType.
									var requestBody = s_cachedSingleByIdDelegates.GetOrAdd(jobItem.ContentType, CreateLookupDelegate)(db, jobItem.ContentId);

									if (requestBody is cyvivan.Connect.ServiceModel.IHasDueDate hasDueDate)
									{
										// For example, Attempts 3 gives true; because the fetch
										// admits up to 3 attempts, this is the final time the row
										// is picked up.
										hasDueDate.IsLastAttempt = jobItem.Attempts.GetValueOrDefault(0) >= MAX_RETRIALS;
									}

									var msg = new global::ServiceStack.Messaging.Message
									{
										Body = requestBody,
										Id = jobItem.MessageId,
										Options = jobItem.Id,
										RetryAttempts = jobItem.Attempts.GetValueOrDefault(0) - 1
									};
									// When a DueDate is present, it is used as CreatedDate.
									if (jobItem.DueDate.HasValue)
									{
										msg.CreatedDate = jobItem.DueDate.Value;
									}
									messages.Add(msg);
								}
							}
							catch (Exception ex)
							{
								// The row is released with Attempts 3 and a due date 15 minutes
								// ahead, so the fetch filter admits it again then, flagged as a
								// last attempt.
								s_log.Error("Could not load sql job object for id={0} from database.".Fmt(jobItem.Id), ex);
								db.UpdateOnly(new SqlMessageQueueItem
								{
									Acked = false,
									Fetched = false,
									Attempts = 3,
									DueDate = DateTime.Now.AddMinutes(15),
									ProcessedBy = (Guid?)null
								}, p => new { p.Acked, p.Fetched, p.Attempts, p.DueDate, p.ProcessedBy }, p => p.Id == jobItem.Id);
							}
						}
					}
				}
				catch (ThreadAbortException)
				{
					throw;
				}
				catch (Exception ex)
				{
					// Failures here are logged and not rethrown; any messages collected so far are
					// still yielded.
					s_log.Error("Could not collect messages from ITEM_JOBS.", ex);
				}

				foreach (var msg in messages)
				{
					yield return msg;
				}
			}
			else
			{
				// When the state is null or the database is not connected, the poll yields
				// nothing.
				s_log.WarnFormat("Sql based messageservice is still waiting for recovery of database connection. Skip execution...");
			}
		}

		private delegate object DynamicLookupDelegate(IDbConnection db, object id);

		/// <summary>
		/// Only envelope-backed messages have a row that can store a response.
		/// </summary>
		public bool CanSendResponse(IMessage request, object response)
		{
			return request is SqlRequestMessage;
		}

		public void SendResponse(IMessage request, object response)
		{
			if (request is SqlRequestMessage req)
			{
				// For an error, the response DTO is extracted and stored with Success false.
				// Either way the XML uses the runtime type.
				var isError = response.IsErrorResponse();
				object r = isError ? response.GetResponseDto() : response;
				var xml = r.SerializeToCdataXml(r.GetType());
				using (var storage = this._dbConnectionFactory())
				{
					var db = storage.Connection;
					db.UpdateOnly(new SqlGenericMessage
					{
						Success = !isError,
						ProcessedAt = (DateTime?)DateTime.Now,
						Response = xml
					}, p => new
					{
						p.Success,
						p.ProcessedAt,
						p.Response
					}, p => p.Id == req.RecordId);
				}
			}
		}

		/// <summary>
		/// Envelope messages need both their AllowRetrials flag and RetryAttempts below 3; other
		/// messages only need the count. For example, a fresh item at -1 is allowed.
		/// </summary>
		public bool AllowRetrials(IMessage request)
		{
			if (request is SqlRequestMessage sqlRequest)
			{
				return sqlRequest.AllowRetrials && request.RetryAttempts < MAX_RETRIALS;
			}
			return request.RetryAttempts < MAX_RETRIALS;
		}

		public void Ack(IMessage message)
		{
			using (var storage = this._dbConnectionFactory())
			{
				var db = storage.Connection;
				// The row is found by the queue item id carried in Options. Fetched stays true,
				// and ProcessedBy is cleared.
				db.UpdateOnly(new SqlMessageQueueItem
				{
					Acked = true,
					Attempts = message.RetryAttempts + 1,
					ProcessedBy = (Guid?)null
				}, p => new
				{
					p.Acked,
					p.Attempts,
					p.ProcessedBy
				}, p => p.Id == message.Options);
			}
		}

		public void Nack(IMessage message)
		{
			// RetryAttempts 0 gives 15 minutes, 1 gives 2 hours, and any other value, including -1
			// for a fresh item, gives 24 hours.
			var dueDate = DateTime.Now + GetNextExecutionDelay(message.RetryAttempts);
			using (var storage = this._dbConnectionFactory())
			{
				var db = storage.Connection;
				// Clearing Fetched and ProcessedBy makes the row eligible again once dueDate
				// passes. Attempts becomes RetryAttempts + 1, so it only grows if RetryAttempts
				// was raised after fetching.
				db.UpdateOnly(new SqlMessageQueueItem
				{
					Acked = false,
					Fetched = false,
					Attempts = message.RetryAttempts + 1,
					DueDate = (DateTime?)dueDate,
					ProcessedBy = (Guid?)null
				}, p => new
				{
					p.Acked,
					p.Fetched,
					p.Attempts,
					p.DueDate,
					p.ProcessedBy
				}, p => p.Id == message.Options);
			}
		}

		private TimeSpan GetNextExecutionDelay(int trial)
		{
			switch (trial)
			{
				case 0:
					return new TimeSpan(0, 15, 0);
				case 1:
					return new TimeSpan(2, 0, 0);
				default:
					return new TimeSpan(24, 0, 0);
			}
		}

		/// <summary>
		/// Pending messages are bodies of T's own table whose job is not acked yet. Each one found gets
		/// updateEntity and its job updateJob, both saved; returns how many were found.
		/// </summary>
		public int EditPendingMessage<T>(Expression<Func<T, bool>> filter, Action<T> updateEntity, Action<SqlMessageQueueItem> updateJob) where T : ServiceStack.Model.IHasId<int>
		{
			using (var storage = this._dbConnectionFactory())
			{
				var db = storage.Connection;
				var count = 0;
				foreach (var entity in db.Select(filter))
				{
					var contentId = entity.Id;
					// Entities with no unacked job of type T are skipped and not counted; a job
					// found this way is counted even when both actions are null.
					var job = db.Single<SqlMessageQueueItem>(x => x.ContentType == typeof(T) && x.ContentId == contentId && x.Acked == false);
					if (job == null)
						continue;

					count++;
					if (updateEntity != null)
					{
						updateEntity(entity);
						db.Update(entity);
					}
					if (updateJob != null)
					{
						updateJob(job);
						db.Update(job);
					}
				}
				return count;
			}
		}

		public List<SendEmail> GetMails(long dataContextId)
		{
			using (var storage = this._dbConnectionFactory())
			{
				var db = storage.Connection;

				// Returns all SendEmail rows for the data context, whatever their queue state.
				return db.Select<SendEmail>(x => x.DataContextId == dataContextId );
			}
		}

		public void Publish<T>(IMessage<T> message)
		{
			var requestBody = message.GetBody();
			// Only the body is forwarded, so the message's own id is not reused and default
			// options apply.
			this.Publish<T>(requestBody);
		}
		
		public void Publish<T>(T messageBody, PulishOptions options = null)
		{
			using (var storage = this._dbConnectionFactory())
			{

				var db = storage.Connection;

				int contentId = -1;
				// Bodies with their own table are saved there and their id becomes ContentId. Any
				// other body is serialized into a SqlGenericMessage envelope.
				bool storeInsideMessageQueue = HasOwnMessageTable(messageBody) == false;
				if (!storeInsideMessageQueue)
				{
					db.Save(messageBody);
					contentId =  (int)messageBody.GetId();
				}
				else
				{
					var envelope = new SqlGenericMessage()
					{
						CreatedAt = DateTime.Now,
						Request = messageBody.SerializeToCdataXml<T>(),
						RequestType = typeof(T),
						AllowRetrials = options?.AllowRetrials ?? false
					};
					db.Save(envelope);
					contentId = envelope.Id;
				}
				
				var job = new SqlMessageQueueItem()
				{
					MessageId = Guid.NewGuid(),
					CreatedDate = DateTime.Now,
					ContentType = storeInsideMessageQueue ? typeof(SqlGenericMessage) : typeof(T),
					ContentId = contentId,
					Attempts = 0,
					WS_InstanceId = _consumerId
				};

				// The options DueDate wins when it has a real value, then the body's own DueDate,
				// and otherwise the item is due now.
				if (options != null && options.DueDate.HasRealValue())
				{
					job.DueDate = options.DueDate;
				}
				else if (messageBody is cyvivan.Connect.ServiceModel.IHasDueDate hasDueDate)
				{
					if (hasDueDate.DueDate.HasValue)
					{
						job.DueDate = hasDueDate.DueDate.Value;
					}
					else
					{
						job.DueDate = DateTime.Now;
					}
				}
				else
				{
					job.DueDate = DateTime.Now;
				}

				// Only SendEmail supplies a priority, and any item still without one gets 1. The
				// fetch orders by descending Priority, so higher values run first.
				if (messageBody is SendEmail objWithPriority)
				{
					job.Priority = objWithPriority.Priority;
				}
				if (!job.Priority.HasValue)
				{
					job.Priority = 1;
				}

				db.Insert(job);
			}
		}

		/// <summary>
		/// Type tests with is also match subclasses of the four listed types.
		/// </summary>
		static bool HasOwnMessageTable<T>(T requestBody)
		{
			if (requestBody is cyvivan.Connect.ServiceModel.AutoConfirmReservation)
				return true;

			if (requestBody is cyvivan.Connect.ServiceModel.SendEmail)
				return true;

			if (requestBody is cyvivan.Connect.ServiceModel.SendPushNotification)
				return true;

			if (requestBody is cyvivan.Connect.ServiceModel.ProcessQrCode)
				return true;

			return false;
		}
	}
}
