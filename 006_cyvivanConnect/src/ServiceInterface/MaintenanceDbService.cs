/*
 * Exposes the service's maintenance operations: resetting test data, order and mail statistics, a
 * statistics mail, self-update from a package, mail-context and database cleanup, free-form
 * notifications, shared-configuration export, persisting runtime state, and ad-hoc SQL queries.
 * Each Any overload handles one request type and works on the request-scoped DbContext,
 * ConfigurationManager and State. Most data access goes through the repository properties, and
 * some raw SQL and OrmLite calls run directly on DbContext.Connection. LoadSharedConfig is the one
 * plain public method, and ConfigExport calls it to rebuild the shared configuration before that
 * configuration is exported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface.Core.Helper;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceModel.Extensions;

namespace cyvivan.Connect.ServiceInterface
{
	public class MaintenanceDbService : ServiceBase
	{
		/// <summary>
		/// Used for test-data reset, the corrupt web login cleanup and reading the database version
		/// in SaveState.
		/// </summary>
		public IMaintenanceRepository MaintenanceRepository { get; set; }

		public IOrderRepository OrderRepository { get; set; }

		public IExportMessageFactory ExportMessageFactory { get; set; }

		/// <summary>
		/// Read only by LoadSharedConfig, which takes every discount from it except the internal
		/// ones.
		/// </summary>
		public IDiscountDetailsRepository DiscountDetailsRepository { get; set; }

		[RequireDbFilter]
		public ResetTestdataResponse Any(ResetTestdata request)
		{
			MaintenanceRepository.ResetTestData(DbContext);
			// The cache is flushed after the reset so that no cached value from before the reset
			// is still served.
			Cache.FlushAll();
			return new ResetTestdataResponse { ResponseStatus = new ResponseStatus { Message = "Test data has been reset." } };
		}

		[RequireDbFilter]
		[AuthenticateUserAccount(false, UserAccountRole.UserManagement, UserAccountRole.ServiceManagement)]
		public GetOrderStatsResponse Any(GetOrderStats request)
		{
			// if either one of the (new) parameters are set, they have to be respected and the old ones can be neglected.
			if (request.From == null)
			{
				// The window always ends today and counts today as one of its days. For example,
				// ForLastNDays = 7 gives From = today minus 6 days, and 1 (or any value below 1)
				// gives From = today.
				if (request.ForLastNDays < 1)
				{
					request.From = DateTime.Today;
				}
				else
				{
					request.From = DateTime.Today.AddDays(-request.ForLastNDays + 1);
				}
			}

			// To defaults to the current time rather than midnight, so orders from earlier today
			// are counted.
			if (request.To == null) { request.To = DateTime.Now; }

			var list = OrderRepository.GetOrderStats(DbContext, request.From, request.To);

			return new GetOrderStatsResponse { OrderStats = list };
		}

		[RequireDbFilter]
		public GetMailStatsResponse Any(GetMailStats request)
		{
			// From has no default here, unlike To, so a caller must always give the start of the
			// window.
			if (request.From == null) { throw new ArgumentException("From missing."); }

			if (request.To == null) { request.To = DateTime.Now; }

			// All three counts use the same duedate window, which includes both ends, and count
			// only mail jobs whose content type is SendEmail. Ok means fetched, acknowledged and
			// successful. Pending means not yet acknowledged, or failed after fewer than 3
			// attempts. Error means a failure with no attempt count or with 3 or more attempts.
			// SqlFmt formats the values through the connection's dialect provider.
			return new GetMailStatsResponse
			{
				Ok = DbContext.Connection.Single<long>("select count(*) from item_jobs inner join item_jobs_mail on item_jobs.ContentId=ITEM_JOBS_MAIL.id where fetched=1 and acked=1 and success=1 and duedate>={0} and duedate<={1} and item_jobs.contentType={2}".SqlFmt(DbContext.Connection.DialectProvider, request.From.Value, request.To.Value, typeof(SendEmail))),
				Pending = DbContext.Connection.Single<long>("select count(*) from item_jobs inner join item_jobs_mail on item_jobs.ContentId=ITEM_JOBS_MAIL.id where (acked=0 or (acked=1 and success=0 and Attempts<3)) and duedate>={0} and duedate<={1} and item_jobs.contentType={2}".SqlFmt(DbContext.Connection.DialectProvider, request.From.Value, request.To.Value, typeof(SendEmail))),
				Error = DbContext.Connection.Single<long>("select count(*) from item_jobs inner join item_jobs_mail on item_jobs.ContentId=ITEM_JOBS_MAIL.id where fetched=1 and acked=1 and success=0 and (attempts is null or Attempts>=3) and duedate>={0} and duedate<={1} and item_jobs.contentType={2}".SqlFmt(DbContext.Connection.DialectProvider, request.From.Value, request.To.Value, typeof(SendEmail))),
			};
		}

		[RequireDbFilter]
		public OrderStatisticsMailResponse Any(OrderStatisticsMail request)
		{
			// An interval outside the three cases below leaves from, to and lastTo all at today,
			// which makes both windows empty.
			var from = DateTime.Today;
			var to = DateTime.Today;
			var lastTo = DateTime.Today;

			switch (request.Interval)
			{
				// Daily gives a current window of yesterday to today and a previous window of the
				// day before that to yesterday. Weekly and monthly do the same with 7 and 14 days,
				// or with 1 and 2 months.
				case IntervalType.Daily:
					from = DateTime.Today.AddDays(-1);
					lastTo = DateTime.Today.AddDays(-2);
					break;
				case IntervalType.Weekly:
					from = DateTime.Today.AddDays(-7);
					lastTo = DateTime.Today.AddDays(-14);
					break;
				case IntervalType.Monthly:
					from = DateTime.Today.AddMonths(-1);
					lastTo = DateTime.Today.AddMonths(-2);
					break;
			}

			var orderStats = this.OrderRepository.GetOrderStats(DbContext, from, to);
			// The previous window ends exactly where the current one starts, so the mail compares
			// two back-to-back periods of equal length.
			var orderStatsLast = this.OrderRepository.GetOrderStats(DbContext, lastTo, from);

			var mailContext = orderStats.CreateOrderStatisticsMailContext(orderStatsLast, request.Interval);
			mailContext.ToDate = to;
			mailContext.FromDate = from;
			// The "Last" dates repeat the bounds used for orderStatsLast, so the template shows
			// the period it is comparing against.
			mailContext.ToDateLast = from;
			mailContext.FromDateLast = lastTo;

			var mail = new SendEmail
			{
				Culture = this.ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
				TemplateName = @"booking_statistics.tmpl",
				DataContext = mailContext,
				DataContextType = typeof(OrderStatisticsMailContext),
			};

			// The routing key ends with the interval name in lower case, so daily, weekly and
			// monthly mails can go to different recipients.
			NotificationManager.Notify(@"statistics.order." + request.Interval.ToString().ToLower(), mail);

			return new OrderStatisticsMailResponse();
		}

		[RequireDbFilter]
		public UpdateServiceResponse Any(UpdateService request)
		{
			// The checks run from cheapest to most expensive: configuration, restart rights, a
			// package source, versions, and only then the download and unpacking.
			if (ConfigurationManager.Settings.GlobalOptions.DisableAutoUpdates)
			{
				throw new cyvivanConnectException("AutoUpdatesDisabled", "Webservice instance has DISABLED auto updates. Service has to be updated locally.");
			}

			string serviceName = ProcessHelper.GetActualServiceName();
			if (!PermissionsHelper.CanRestartService(serviceName))
			{
				throw new cyvivanConnectException("NoAdmin", $"Insufficient rights to restart service '{serviceName}' => Update not possible.");
			}

			// At least one of three package sources is required. When more than one is given, raw
			// bytes come first, then Base64 and then the download link.
			if (request.PackageData.IsNullOrEmpty() && String.IsNullOrEmpty(request.PackageDataBase64) && String.IsNullOrEmpty(request.DownloadLink))
			{
				throw new cyvivanConnectException("UrlMissing", "URL (or package data) for update package missing.");
			}

			var updateInfo = new UpdateInfo()
			{
				UpdateRequest = request,
				ServiceName = serviceName,
				RabbitMqConfig = ConfigurationManager.Settings.RabbitMqConfig,
			};

			log.Warn("Initiating update");

			//validate current release version
			if (!Version.TryParse(request.NewWsVersion, out var newWsVersion)) throw new ArgumentException("NewWsVersion field does not contain valid version string.");
			// A new version is accepted only if it is strictly newer than the running one and the
			// running one is at least the required version. For example, running 2.3.0 with new
			// 2.4.0 and required 2.2.0 passes, but new 2.3.0 stops with AlreadyCurrentVersion.
			var currentWsVersion = Version.Parse(State.Version);
			if (currentWsVersion >= newWsVersion) throw new cyvivanConnectException("AlreadyCurrentVersion", $"Current version '{currentWsVersion}' already installed.");

			if (!Version.TryParse(request.RequiredWsVersion, out var requiredWsVersion)) throw new ArgumentException("RequiredWsVersion field does not contain valid version string.");
			if (currentWsVersion < requiredWsVersion) throw new cyvivanConnectException("UpdatePrerequisitesNotMatched", $"Update required version '{currentWsVersion}'.");

			//validate current db version
			Version requiredDbVersion;
			var currentDbVersion = Version.Parse(State.DbVersion);
			// The minimum database version comes from the Lissy field or the Privoria field,
			// depending on the configured target system, and the current database version must be
			// at least that value.
			if (this.ConfigurationManager.Settings.TargetSystemOptions.TargetType == TargetSystemEnum.LISSY)
			{
				if (!Version.TryParse(request.RequiredLissyVersion, out requiredDbVersion)) throw new ArgumentException("RequiredLissyVersion does not contain valid version string.");
			}
			else
			{
				if (!Version.TryParse(request.RequiredPrivoriaVersion, out requiredDbVersion)) throw new ArgumentException("RequiredLissyVersion does not contain valid version string.");
			}
			if (currentDbVersion < requiredDbVersion) throw new cyvivanConnectException("UpdatePrerequisitesNotMatched", $"Update requires db version '{requiredDbVersion}'. Currently installed version: '{currentDbVersion}'");

			// Whichever source is used, the package ends up in the same temporary zip file, so the
			// steps after this do not depend on where it came from.
			string tmpPackagePath = PathHelper.GetTempFileName("zip");
			string updateInfoPath;
			if (!request.PackageData.IsNullOrEmpty())
			{
				File.WriteAllBytes(tmpPackagePath, request.PackageData);
				log.DebugFormat("Saved package from mq message to temporary folder at: {0}", tmpPackagePath);
			}
			else if (!String.IsNullOrEmpty(request.PackageDataBase64))
			{
				File.WriteAllBytes(tmpPackagePath, Convert.FromBase64String(request.PackageDataBase64));
				log.DebugFormat("Saved base64 encoded package from mq message to temporary folder at: {0}", tmpPackagePath);
			}
			else
			{
				log.DebugFormat("Starting download: {0}", request.DownloadLink);
				using (var myWebClient = new System.Net.WebClient())
				{
					myWebClient.Proxy = ProxyHelper.GetProxy(ConfigurationManager);
					// The download uses the proxy from the service configuration.
					myWebClient.DownloadFile(request.DownloadLink, tmpPackagePath);
				}
				log.DebugFormat("Download complete: {0} ({1})", request.DownloadLink, tmpPackagePath);
			}

			request.PackageData = null; //delete data variable since it would get logged in the console call probably.

			//verify checksum
			if (String.IsNullOrEmpty(request.Checksum))
			{
				log.DebugFormat("Package did not specify checksum. Skip verification.");
			}
			else
			{
				// The two checksums are compared as plain strings, so the request must give them
				// in exactly the form GetSHA256Checksum returns. An empty checksum skips this
				// check.
				if (PathHelper.GetSHA256Checksum(tmpPackagePath) != request.Checksum)
				{
					throw new Exception("Could not verify update package.");
				}
			}

			// The package is unzipped into a fixed updatePackage subfolder of the service's
			// temporary directory, and the updater later receives this path through updateInfo.
			updateInfo.PackageDir = Path.GetFullPath(PathHelper.GetSubFolder(PathHelper.CyvivanConnect_TempDir, @"updatePackage"));
			ZipHelper.Unzip(tmpPackagePath, updateInfo.PackageDir);
			log.DebugFormat("Update package unzipped to '{0}'", updateInfo.PackageDir);

			// Every package must contain _update.xml at its root, listing the files to delete and
			// to copy. Without it the update stops before any installed file is changed.
			updateInfoPath = Path.Combine(updateInfo.PackageDir, @"_update.xml");
			if (!File.Exists(updateInfoPath))
			{
				throw new Exception($"Could not find update information file: {updateInfoPath}");
			}

			updateInfo.FilesInfo = File.ReadAllText(updateInfoPath, System.Text.Encoding.UTF8).FromXml<UpdateFilesInfo>();
			if (updateInfo.FilesInfo == null)
			{
				throw new Exception($"Could not extract update information from {updateInfoPath}");
			}

			log.DebugFormat("Update infos retrieved from file '{0}'", updateInfoPath);

			// In local-only modes the service replaces files itself. Service_localOnly handles
			// every listed file, while Both_localOnly handles only the entries starting with
			// "Updater", so the update tool is refreshed before it is started.
			if (request.UpdateType == UpdateType.Service_localOnly || request.UpdateType == UpdateType.Both_localOnly)
			{
				string baseDir = AppDomain.CurrentDomain.BaseDirectory;
				if (updateInfo.FilesInfo.DeleteFiles != null)
				{
					// Deletions run before copies, so a file that is listed in both ends up as the
					// new copy from the package.
					foreach (var file in updateInfo.FilesInfo.DeleteFiles.Where(x => request.UpdateType == UpdateType.Service_localOnly || x.StartsWith("Updater")))
					{
						string filePath = Path.Combine(baseDir, file);
						if (File.Exists(filePath))
						{
							File.Delete(filePath);
							log.DebugFormat("File {0} deleted.", filePath);
						}
						else
						{
							log.DebugFormat("File {0} could not be found.", filePath);
						}
					}
				}

				if (updateInfo.FilesInfo.CopyFiles != null)
				{
					foreach (var file in updateInfo.FilesInfo.CopyFiles.Where(x => request.UpdateType == UpdateType.Service_localOnly || x.StartsWith("Updater")))
					{
						string targetPath = Path.Combine(baseDir, file);
						string sourcePath = Path.Combine(updateInfo.PackageDir, file);
						string dir = Path.GetDirectoryName(targetPath);
						// Target folders are created as needed so that the package can add new
						// subdirectories.
						if (!Directory.Exists(dir))
						{
							Directory.CreateDirectory(dir);
						}

						// Existing files are overwritten, and the source is taken from the same
						// relative path inside the unzipped package.
						File.Copy(sourcePath, targetPath, true);
						log.DebugFormat("File {0} exchanged.", targetPath);
					}
				}
			}

			// Service_localOnly finishes here, with IsLastMessage set because no further progress
			// messages follow.
			if (request.UpdateType == UpdateType.Service_localOnly)
			{
				return new UpdateServiceResponse()
				{
					IsLastMessage = true,
					Date = DateTime.Now,
					Message = "Update completed.",
				};
			}
			else if (request.UpdateType == UpdateType.Both || request.UpdateType == UpdateType.Both_localOnly)
			{
				// For Both and Both_localOnly the rest of the update is handed to the console
				// updater along with updateInfo. The response is sent with IsLastMessage false
				// because the updater carries on.
				ProcessHelper.CallConsoleApp(UPDATER_PATH, updateInfo);

				return new UpdateServiceResponse()
				{
					Date = DateTime.Now,
					IsLastMessage = false,
					Message = "Update request was passed to update tool.",
				};
			}
			else
			{
				// Any other update type is rejected here, after the package has already been
				// written and unzipped.
				throw new NotSupportedException($"Webservice does not support update of type '{request.UpdateType}'");
			}
		}

		[RequireDbFilter]
		public ClearMailContextResponse Any(ClearMailContext request)
		{
			// A null request or a Months value of zero or below is rejected before any row is
			// touched.
			if (request == null || request.Months <= 0)
				throw new ArgumentOutOfRangeException(@"Months must be greater than 0.");

			// Only the DataContext column is set to null, and the rows themselves stay. For
			// example, Months = 3 clears mails processed on or before the same day three months
			// ago, and the returned count is the number of rows changed.
			int count = DbContext.Connection.UpdateOnly(new SendEmail { DataContext = null },
				x => new { x.DataContext },
				p => p.ProcessedAt <= DateTime.Today.AddMonths(-1 * request.Months));

			return new ClearMailContextResponse { Count = count };
		}

		[WaitForDbRequestFilter]
		public SendNotificationResponse Any(SendNotification request)
		{
			request.RoutingKey.ThrowIfNullOrEmpty(nameof(request.RoutingKey));

			// A body that is blank or only whitespace means a mail-only notification, which needs
			// Mail. Otherwise Header and Body must both be set.
			if (string.IsNullOrWhiteSpace(request.Body))
			{
				request.Mail.ThrowIfNull(nameof(request.Mail));
			}
			else
			{
				request.Header.ThrowIfNullOrEmpty(nameof(request.Header));
				request.Body.ThrowIfNullOrEmpty(nameof(request.Body));
			}

			NotificationManager.Notify(request.RoutingKey, request.Header, request.Body, request.Mail);
			return new SendNotificationResponse();
		}

		[WaitForDbRequestFilter]
		public CleanUpDatabaseResponse Any(CleanUpDatabase request)
		{
			log.Debug("Start database cleanup of corrupt web logins.");

			// The repository cleanup runs outside any try block, so an error there ends the
			// request. The two cleanup steps below only log their errors, and the response is
			// still returned.
			CleanUpDatabaseResponse response = MaintenanceRepository.CleanUpDatabase(DbContext);

			log.Debug("Database cleanup of corrupt web logins complete.");

			try
			{
				// Only generic messages from this instance's export target that are 90 or more
				// days old are removed. The second statement then deletes generic job rows that no
				// ITEM_JOBS row references any more.
				DbContext.Connection.Delete<SqlMessageQueueItem>(x => x.ContentType == typeof(SqlGenericMessage) && x.CreatedDate <= DateTime.Today.AddDays(-90) && x.WS_InstanceId == ConfigurationManager.Settings.ExportOptions.ExportTarget);
				DbContext.Connection.ExecuteNonQuery("delete from ITEM_JOBS_GENERIC where not exists (select 1 from ITEM_JOBS j where j.contentId=ITEM_JOBS_GENERIC.id)");
				log.Debug("Database cleanup of generic requests complete.");
			}
			catch (Exception ex)
			{
				log.Error("Could not cleanup ITEM_JOBS_GENERIC records.", ex);
			}

			//---------------------------------------------------------------------
			// execute user defined cleanup script
			//---------------------------------------------------------------------
			try
			{
				// The optional cleanup script is taken from the Maintenance/Cleanup SQL template,
				// and its variables are filled from the "Variables" set. An empty template is
				// skipped, and ScriptOk then keeps the value the repository gave it.
				var command = this.ConfigurationManager.SqlTemplates.GetQuery("Maintenance", "Cleanup");
				if (!command.Statement.IsNullOrEmptyAfterTrim())
				{
					var sqlCommand = SqlTemplateExtensions.Eval(this.ConfigurationManager.SqlTemplates.GetVariables("Variables"), command.Statement);
					// A positive export timeout is used for the script. Otherwise the timeout is
					// fixed at 180 seconds.
					if (ConfigurationManager.Settings.ExportOptions.ExportSqlCommandTimeout > 0)
					{
						log.DebugFormat("Overwrite command timeout during cleanup script: {0}s => {1}s", OrmLiteConfig.CommandTimeout, ConfigurationManager.Settings.ExportOptions.ExportSqlCommandTimeout);
						DbContext.Connection.CommandTimeout = ConfigurationManager.Settings.ExportOptions.ExportSqlCommandTimeout;
					}
					else
					{
						DbContext.Connection.CommandTimeout = 180;
					}

					DbContext.Connection.ExecuteScript(sqlCommand);

					log.DebugFormat("Cleanup script executed successfully");
					response.ScriptOk = true;
				}
			}
			catch (Exception ex)
			{
				log.Error("Could not execute cleanup script.", ex);
				response.ScriptOk = false;
			}

			return response;
		}

		/// <summary>
		/// Builds the shared configuration from two optional SQL templates and the discount list.
		/// The dictionaries are created empty at the start, so a skipped query leaves an empty
		/// dictionary rather than null.
		/// </summary>
		public SharedConfiguration LoadSharedConfig(IOrmLiteDbContext dbContext)
		{
			SharedConfiguration sharedConfiguration = new SharedConfiguration()
			{
				ComboBoxItems = new Dictionary<string, List<ComboxItem>>(),
				DynamicDataFields = new Dictionary<DynamicDataArea, List<DynamicDataFieldMetadata>>(),
			};

			var variables = this.ConfigurationManager.SqlTemplates.GetVariables();

			//-------------------------------------------------------------------
			// get comboBox items for UI from db
			//-------------------------------------------------------------------
			SqlCommand combodboxQuery = this.ConfigurationManager.SqlTemplates.GetQuery("Config", "ComboboxItems");
			if (!combodboxQuery.Statement.IsNullOrEmptyAfterTrim())
			{
				string sql = SqlTemplateExtensions.Eval(variables, combodboxQuery.Statement);

				var dbResult = dbContext.Connection.Select<ComboxItemDto>(sql);
				// Rows are grouped by Type, and each group becomes one dictionary entry. Rows
				// whose conversion to ComboxItem gives null are dropped from their group.
				foreach (var group in dbResult.GroupBy(x => x.Type))
				{
					sharedConfiguration.ComboBoxItems[group.Key] = group.Select(x => (ComboxItem)x).Where(x => x != null).ToList();
				}

				log.Debug(string.Format("Script to retrieve combox entries yielded {0} categories with a total of {1} entries.", sharedConfiguration.ComboBoxItems.Count, dbResult.Count));
			}
			else
			{
				log.Debug("Script to retrieve combox entries was empty. => skipped.");
			}


			//-------------------------------------------------------------------
			// get metadata for dynamic fields
			//-------------------------------------------------------------------
			SqlCommand metadataQuery = this.ConfigurationManager.SqlTemplates.GetQuery("Config", "DynamicFieldsMetadata");
			if (!metadataQuery.Statement.IsNullOrEmptyAfterTrim())
			{
				string sql = SqlTemplateExtensions.Eval(variables, metadataQuery.Statement);

				var dbResult = dbContext.Connection.Select<DynamicDataFieldMetadataDto>(sql);
				// The metadata works the same way as the combo box items, grouped by Area, with
				// null conversions dropped.
				foreach (var group in dbResult.GroupBy(x => x.Area))
				{
					sharedConfiguration.DynamicDataFields[group.Key] = group.Select(x => (DynamicDataFieldMetadata)x).Where(x => x != null).ToList();
				}

				log.Debug(string.Format("SQL-Script to retrieve metadata for dynamic fields yielded {0} categories with a total of {1} entries.", sharedConfiguration.DynamicDataFields.Count, dbResult.Count));
			}
			else
			{
				log.Debug("SQL-Script to retrieve metadata for dynamic fields was empty. => skipped.");
			}

			// Only discounts whose Internal flag is false are kept.
			sharedConfiguration.UserDiscounts = DiscountDetailsRepository.GetAllDiscounts(dbContext).Safe().Where(x => x.Internal == false).ToList();

			return sharedConfiguration;
		}

		public ConfigExportResponse Any(ConfigExport request)
		{
			// load combox and dynamic data meta fields from db
			SharedConfiguration sharedConfiguration = LoadSharedConfig(DbContext);
			// The new shared configuration is stored on ConfigurationManager before the export, so
			// later requests use it even if the export fails.
			ConfigurationManager.Shared = sharedConfiguration;

			// export settings file since sharedConfiguration has been updated
			ConfigExportResponse exportResponse = this.ExportMessageFactory.ExportSettings(this.ConfigurationManager.Settings, sharedConfiguration, State);
			// VendorId is updated only when the export succeeds.
			if (!exportResponse.IsError())
			{
				State.VendorId = exportResponse.VendorId;
			}

			return exportResponse;
		}

		[RequireDbFilter]
		public SaveStateResponse Any(SaveState request)
		{
			try
			{
				ServiceBase.log.Debug("Persisting state (export stats, etc) to database.");
				var state = State;
				var options = this.ConfigurationManager?.Settings?.ExportOptions;
				// State is written only while the database is marked as connected. Rows are
				// matched by Key within this export target.
				if (state != null && state.DatabaseConnected)
				{
					if (DbContext != null && options != null)
					{
						var items = DbContext.Connection.Select<ItemStates>(x => x.ExportTarget == options.ExportTarget).ToSafeDictionary(x => x.Key);
						foreach (var key in state.GetAllStates())
						{
							if (items.TryGetValue(key, out ItemStates item))
							{
								string value = state.GetItemState(key);
								// An existing row is updated only when the new value contains more
								// than whitespace. A missing row is inserted whenever the value is
								// not empty, and its Timestamp is set to now.
								if (!value.IsNullOrEmptyAfterTrim())
								{
									item.Value = value;
									DbContext.Connection.Update(item);
								}
							}
							else
							{
								string value = state.GetItemState(key);
								if (!value.IsNullOrEmpty())
								{
									ItemStates insert = new ItemStates()
									{
										ExportTarget = options.ExportTarget,
										Key = key,
										Value = value,
										Timestamp = DateTime.Now,
									};

									DbContext.Connection.Insert(insert, false);
								}
							}
						}
					}
				}
				else
				{
					ServiceBase.log.Error("Could not save state to database since database was no longer available.");
				}

				ServiceBase.log.Debug("Persisting export stats to database completed.");


				//verify database version is still the same (in case of an automatically or manually triggered update)

				var dbVersion = MaintenanceRepository.GetDbVersion(DbContext, false);
				if (!string.IsNullOrWhiteSpace(dbVersion) && dbVersion != State.DbVersion)
				{
					State.DbVersion = dbVersion;
				}
			}
			catch (Exception ex)
			{
				// Every error is logged and not rethrown, so the caller always gets an empty
				// response.
				ServiceBase.log.Error("Error while persisting export states.", ex);
			}

			return new SaveStateResponse();
		}


		[RequireDbFilter]
		[AuthenticateUserAccount(false, UserAccountRole.UserManagement, UserAccountRole.ServiceManagement)]
		public ExecuteCustomQueryResponse Any(ExecuteCustomQuery request)
		{
			// The statement must not be empty and must pass SqlVerifyFragment before any variable
			// is substituted.
			request.Statement.ThrowIfNullOrEmpty();
			request.Statement.SqlVerifyFragment();

			var variables = ConfigurationManager.GetDefaultVariables(State);

			// Template variables are substituted first, and the result then goes through Velocity,
			// so Velocity also sees the values that were filled in.
			var sql = SqlTemplateExtensions.Eval(variables, request.Statement);
			sql = VelocityExtensions.EvalVelocity(variables, sql);

			var dataSet = DbContext.Connection.FillDataSet(sql);

			var resultTables = new List<TableDto>(dataSet.Tables.Count);
			int tableIdx = 0;
			// Each result table keeps its position as a zero-based Index, and its columns are
			// numbered the same way, with the .NET type name of each column.
			foreach (DataTable table in dataSet.Tables)
			{
				int columnIdx = 0;
				var columns = new List<ColumnDto>(table.Columns.Count);
				foreach (DataColumn column in table.Columns)
				{
					columns.Add(new ColumnDto { Name = column.ColumnName, TypeName = column.DataType.Name, Index = columnIdx++, });
				}

				var rows = new List<object[]>(table.Rows.Count);
				foreach (DataRow row in table.Rows)
				{
					//administration webinterface does not make any difference between DbNull and empty string.
					//therefore DbNull can be replaced by null which is converted to an empty string by cyvivan.platform web service.
					object[] values = row.ItemArray;
					for (int i = 0; i < values.Length; i++)
					{
						// Each DBNull in a row is replaced with null.
						if (values[i] == DBNull.Value) { values[i] = null; }
					}

					rows.Add(values);
				}

				resultTables.Add(new TableDto { Index = tableIdx++, Name = table.TableName, Columns = columns, Rows = rows });
			}

			return new ExecuteCustomQueryResponse { Tables = resultTables, };
		}
	}
}
