/*
 * Exposes a full and a diff image export and a single-image save as service operations. Both
 * exports share ExportImages, which streams images from ImageRepository through an
 * ImageExportContext and normalizes each one. It then publishes each image to a temporary data
 * queue and sends one summary message to the "images" queue. Next it waits for the API's reply on
 * a temporary comm queue, commits the context and stores any returned file links. Only requests
 * with ToMqServer set are exported; the resulting stats are kept in the shared State.
 */
using System;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;
using System.IO;
using System.Security;
using System.Threading;
using System.Web;
using ServiceStack.FluentValidation;

namespace cyvivan.Connect.ServiceInterface
{
	public class ImageService : ServiceBase
	{
		/// <summary>
		/// Used whenever a request asks for an MqPackageSize below 1.
		/// </summary>
		private const int DEFAULT_PACKAGE_SIZE = 50;

		/// <summary>
		/// Required only for MQ exports; ExportImages throws when it is null and ToMqServer is set.
		/// </summary>
		public IExportMessageFactory ExportMessageFactory { get; set; }

		public IImageRepository ImageRepository { get; set; }

		[RequireDbFilter]
		public ImageExportResponse Any(FullImageExport request)
		{
			log.Debug("Starting full image export");

			var result = ExportImages(request, ExportType.Full);

			// The stats are stored in State for later reads; if ExportImages throws, this is never
			// reached and the previous status stays.
			if (result != null && result.Stats != null)
			{
				State.LastFullImageExportStatus = result.Stats;
			}
			else
			{
				State.LastFullImageExportStatus = null;
			}
            

			return result;
		}

		[RequireDbFilter]
		public ImageExportResponse Any(DiffImageExport request)
		{
			log.Debug("Starting diff image export");

			var result = ExportImages(request, ExportType.Diff);

			if (result != null && result.Stats != null)
			{
				State.LastDiffImageExportStatus = result.Stats;
			}
			else
			{
				State.LastDiffImageExportStatus = null;
			}

			return result;
		}

		private ImageExportResponse ExportImages(ImageExportRequestBase request, ExportType type)
		{
			var totalStopWatch = System.Diagnostics.Stopwatch.StartNew();
			var stopWatch = new System.Diagnostics.Stopwatch();

			// Any size of 0 or less becomes 50.
			while (request.MqPackageSize < 1)
				request.MqPackageSize = DEFAULT_PACKAGE_SIZE;

			var exportResponse = new ImageExportResponse
			{
				Username = this.ConfigurationManager.Settings.ExportOptions.UploadUserName,
				Password = this.ConfigurationManager.Settings.ExportOptions.UploadPassword,
				Date = DateTime.Now,
				Type = type,
				DropImages = request.DropImages
			};
            
			var exportStats = new ImageStats()
			{
				Date = DateTime.Now
			};

			// Only a positive setting overrides the connection timeout; the log shows the OrmLite
			// default as the old value.
			if (this.ConfigurationManager.Settings.ExportOptions.ExportSqlCommandTimeout > 0)
			{
				log.DebugFormat("Overwrite command timeout during course export: {0}s => {1}s", OrmLiteConfig.CommandTimeout, this.ConfigurationManager.Settings.ExportOptions.ExportSqlCommandTimeout);
				this.DbContext.Connection.CommandTimeout = this.ConfigurationManager.Settings.ExportOptions.ExportSqlCommandTimeout;
			}

			using (var workbench = new ImageExportContext(DbContext, ConfigurationManager.SqlTemplates, ConfigurationManager.Settings.ExportOptions.ExportTarget, exportInfo: null, ownerFilter: null, type: type))
			{
				log.Debug("Lazily collect and upload image data.");

				if (request.ToMqServer)
				{
					AssertExtensions.ThrowIfNull(this.ExportMessageFactory, "MQ-Server not configured for export.");
					using (var publisher = new RobustMessagePublisher(this.ExportMessageFactory, maxErrors: 5))
					{
						// Two temporary queues per export: the data queue gets one message per
						// image, the comm queue gets the API's answer.
						exportResponse.DataQueueName = publisher.CreateTempQueue();
						exportResponse.CommQueueName = publisher.CreateTempQueue();

						foreach (var img in ImageRepository.GetAllImages(workbench))
						{
							try
							{
								// The limit is in MB and falls back to 10 when the setting is
								// null; with 10 it is 10 * 1024 * 1024 = 10,485,760 bytes.
								// Oversized data is dropped, so the image then takes the
								// empty-data path below.
								if (img.ImageData?.Length > (this.ConfigurationManager.Settings.ExportOptions.MaxOriginalImageSize ?? 10).WithDefault(10) * 1024 * 1024)
								{
									log.WarnFormat("File {0} is too big: {1} MB (Limit {2} MB)", img.ImageId, (img.ImageData.Length / (1024.0 * 1024.0)).ToString("0.##"), (this.ConfigurationManager.Settings.ExportOptions.MaxOriginalImageSize ?? 10).WithDefault(10));
									img.ImageData = null;
								}

								// drop empty images
								if (img.ImageData.IsNullOrEmpty())
								{
									// An update or owner-relation removal without data becomes a
									// delete. Insert or BlobUpdate throws, which the catch below
									// turns into an ErrorCount increment.
									if (img.DbChangeAction.IsIn(DbChangeAction.update, DbChangeAction.RemoveOwnerRelation))
									{
										img.DbChangeAction = DbChangeAction.delete;
									}
									else if (img.DbChangeAction.IsIn(DbChangeAction.insert, DbChangeAction.BlobUpdate))
									{
										throw new Exception("Cannot insert image without data");
									}
								}

								// Prefixes the local id with the vendor and a type code per owner
								// type; any other owner type keeps its SID unchanged.
								switch (img.OwnerType)
								{
									case OwnerType.Course:
										img.SID = new GlobalId(this.State.VendorId, GlobalId.CourseType, img.SID.LocalId);
										break;
									case OwnerType.Lecturer:
										img.SID = new GlobalId(this.State.VendorId, GlobalId.LecturerType, img.SID.LocalId);
										break;
									case OwnerType.Venue:
										img.SID = new GlobalId(this.State.VendorId, GlobalId.VenuesType, img.SID.LocalId);
										break;
									case OwnerType.Organization:
										img.SID = new GlobalId(this.State.VendorId, GlobalId.OrganizationType, img.SID.LocalId);
										break;
								}

								// Try to detetect content type 
								if (StringExtensions.IsNullOrEmpty(img.FileExtension))
								{
                                    // The extension comes from Path when present, otherwise
                                    // ".jpeg" is assumed.
                                    if (!StringExtensions.IsNullOrEmpty(img.Path))
                                    {
                                        img.FileExtension = Path.GetExtension(img.Path);
                                    }
                                    else
                                    {
                                        img.FileExtension = ".jpeg";
                                    }
								}

								if(StringExtensions.IsNullOrEmpty(img.ContentType))
								{
									// Compared in lower case, so ".JPG" maps to "image/jpeg";
									// unknown extensions become "application/octet-stream".
									switch (img.FileExtension.ToLower())
									{
										case ".jpeg":
										case ".jpg":
											img.ContentType = "image/jpeg";
											break;
										case ".png":
											img.ContentType = "image/png";
											break;
										case ".pdf":
											img.ContentType = "application/pdf";
											break;
										default:
											img.ContentType = "application/octet-stream";
											break;
									}
								}

								// Convert and compress image data to stipulated dimensions
								if (img.DbChangeAction != DbChangeAction.delete)
								{
									// Base64 input is decoded only when no byte array is present.
									if (img.ImageData == null && img.ImageData64 != null)
									{
										img.ImageData = Convert.FromBase64String(img.ImageData64);
									}

									// Sizes are summed in whole KB by integer division, e.g.
									// 1,500,000 bytes adds 1464.
									exportStats.ImageSize += img.ImageData.Length / 1024;

									if (img.ContentType.StartsWith("image") && img.ImageData != null)
									{
										// CompressedImageSize is read after ScaleDownImage (1024
										// by 768), so it measures the scaled data. The byte array
										// is then cleared before publishing.
										stopWatch.Restart();
										ImageHelper.ScaleDownImage(img, 1024, 768);
										StringHelper.NullifyIfEmpty(img.Copyright);
										exportStats.CompressedImageSize += img.ImageData.Length / 1024;
										img.ImageData = null;
										stopWatch.Stop();
										
										exportStats.DurationConversionsMs += stopWatch.ElapsedMilliseconds;
									}
									else
									{
										// if it's no image, don't resize it!!!

										exportStats.CompressedImageSize += img.ImageData.Length / 1024;
										// Non-image content is not scaled and travels as base64
										// only.
										img.ImageData64 = Convert.ToBase64String(img.ImageData);
										// Do not send base64 as byte array again....
										img.ImageData = null;
									}
								}

								// The same response object is reused for every image message, so
								// ImageContainer is set per image and cleared after publishing.
								exportResponse.ImageContainer = img;

								stopWatch.Restart();
								publisher.Publish("", exportResponse.DataQueueName, exportResponse, true);
								stopWatch.Stop();
								exportStats.DurationUploadMs += stopWatch.ElapsedMilliseconds;

								// ExportSize and ImageCount count only images that reached Publish
								// without an exception.
								exportResponse.ExportSize++; exportStats.ImageCount++;
								exportResponse.ImageContainer = null; // Reduzieren der zu sendende Datenmenge
							}
							catch (Exception e)
							{
								// A failing image is logged and counted; the loop continues with
								// the next one.
								log.Warn($"Could not export image: {img.ImageId}-{img.OwnerType}-{img.SID.LocalId}", e);
								exportStats.ErrorCount++;
							}
						}

						exportResponse.ImageContainer = null;
						
						stopWatch.Restart();
						// The summary carries both queue names and the upload credentials. It is
						// sent only when at least one image was published.
						if(exportResponse.ExportSize > 0) publisher.Publish("", "images", exportResponse);
						stopWatch.Stop();
						exportStats.DurationUploadMs += stopWatch.ElapsedMilliseconds;
						try
						{
							if (exportResponse.ExportSize > 0)
							{
								stopWatch.Restart();
								// Waits up to 900000 ms (15 minutes) for the reply, and can be
								// cancelled through the request's token.
								var apiResponse = publisher.Receive<ImageImportApiResponse>(exportResponse.CommQueueName, 900000, request.CancellationToken);
								if (apiResponse != null)
								{
									log.DebugFormat("Image-Export processed by API: {0}", apiResponse.ToJson());
									exportResponse.ApiResponse = apiResponse;
								}
								stopWatch.Stop();
								exportStats.DurationApiImportMs = stopWatch.ElapsedMilliseconds;
							}
							else
							{
								log.Debug("No changed images available. Skip export.");
							}
						}
						catch (TimeoutException e)
						{
							stopWatch.Stop();
							exportStats.DurationApiImportMs = stopWatch.ElapsedMilliseconds;
							// Rethrown with a clearer message; the finally block still records the
							// durations first.
							throw new TimeoutException("Timeout (API did not respond in time)", e);
						}
						finally
						{
							totalStopWatch.Stop();
							exportStats.DurationTotalMs = totalStopWatch.ElapsedMilliseconds;
							// Query time is the remainder: total 60000, API 20000, upload 10000
							// and conversions 5000 give 25000 ms.
							exportStats.DurationQueriesMs = exportStats.DurationTotalMs - exportStats.DurationApiImportMs - exportStats.DurationUploadMs - exportStats.DurationConversionsMs;
						}
					}

					// Reached only when the publishing block finished without an exception. Links
					// are saved only when the API returned files.
					workbench.Commit();
					if (exportResponse.ApiResponse != null && !exportResponse.ApiResponse.Files.IsNullOrEmpty()) {
						ImageRepository.SaveLinks(DbContext, exportResponse.ApiResponse.Files);
					}
				}
			}

			log.Debug("#####################");
			log.Debug("Export-Stats:");
			log.DebugFormat("Images: {0}\r\nSize: {1} Kb\r\nSavedTraffic: {2} Kb", exportStats.ImageCount,
				 exportStats.ImageSize, exportStats.CompressedImageSize);
			log.Debug("#####################");

			// Both outcomes report code "200"; the message's saved traffic is ImageSize minus
			// CompressedImageSize in KB.
			if (exportResponse.ExportSize > 0)
			{
				var miSaved = string.Format("Export successfull.\r\nImages: {0}\r\nSize: {1} Kb\r\n (Saved traffic through resizing: {2} Kb)",
					exportStats.ImageCount,
					exportStats.CompressedImageSize,
					(exportStats.ImageSize - exportStats.CompressedImageSize));

				exportResponse.ResponseStatus = new ResponseStatus
				{
					ErrorCode = "200",
					Message = miSaved
				};
			}
			else
			{
				exportResponse.ResponseStatus = new ResponseStatus
				{
					ErrorCode = "200",
					Message = "No changed images available. Skipped export."
				};
			}

			// The credentials were needed in the published summary and are removed before the
			// response goes back to the caller.
			exportResponse.Username = null;
			exportResponse.Password = null;
			exportResponse.Stats = exportStats;

			return exportResponse;
		}

		[RequireDbFilter]
		[LogRequest]
		[AuthenticateUserAccount(false, UserAccountRole.Admin, UserAccountRole.Editor, UserAccountRole.Owner)]
		public SaveImageResponse Any(SaveImage request)
		{
			// Delete and RemoveOwnerRelation need no image data. Any other action requires
			// ImageData64, decodes it when the byte array is empty, takes its SID from OwnerId and
			// is scaled to 1024 by 768 before saving.
			AssertExtensions.ThrowIfNull(request.ImageContainer, "ImageContainer");
			
			if (request.ImageContainer.DbChangeAction != DbChangeAction.delete &&
			     request.ImageContainer.DbChangeAction != DbChangeAction.RemoveOwnerRelation) {
				AssertExtensions.ThrowIfNull(request.ImageContainer.ImageData64, "ImageContainer.ImageData64");
				if (request.ImageContainer.ImageData.IsEmpty()) {
					request.ImageContainer.ImageData = Convert.FromBase64String(request.ImageContainer.ImageData64);
				}
				request.ImageContainer.SID = request.OwnerId;
				ImageHelper.ScaleDownImage(request.ImageContainer, 1024, 768 );
			}
			
			var result = ImageRepository.SaveImage(DbContext, request.ImageContainer);
			// The returned container is sent back without its byte array.
			result.ImageData = null;
			
			return new SaveImageResponse {
				ImageContainer = result
			};
		}
	}
}
