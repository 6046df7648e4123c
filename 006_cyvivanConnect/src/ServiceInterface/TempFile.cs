using ServiceStack;
using ServiceStack.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.Web;

namespace cyvivan.Connect.ServiceInterface
{
	public class TempFile : IDisposable
	{
		public String Path { get; private set; }

		public TempFile(String extension, String inFolder = "")
		{
			// Empty or null folder falls back to the shared temp directory.
			if (String.IsNullOrEmpty(inFolder))
			{
				Path = PathHelper.GetTempFileName(extension, PathHelper.CyvivanConnect_TempDir);
			}
			else
			{
				Path = PathHelper.GetTempFileName(extension, inFolder);
			}
		}

		~TempFile()
		{
			// Deletes the file if the caller never disposed it; a second call after Dispose finds
			// no file and does nothing.
			Dispose();
		}

		#region IDisposable Members

		public void Dispose()
		{
			// All errors are swallowed so that a call from the finalizer never throws.
			try
			{
				if (File.Exists(Path))
				{
					File.Delete(Path);
				}
			}
			catch
			{
			}
		}

		#endregion
	}

	/// <summary>
	/// This class provides failure-robust message publishing by wrapping IExportMessageProducer.
	/// It catches exceptions and tries to publish the message multiple times.
	/// When exceptions persist, a cyvivanConnectException is thrown.
	/// Cancellation exceptions are rethrown immediately.
	/// </summary>
	public class RobustMessagePublisher : IExportMessageProducer, IDisposable
	{
		private readonly IExportMessageFactory _factory;
		private readonly int _maxErrors;
		static ILog s_log = LogManager.GetLogger(typeof(RobustMessagePublisher));

		private int _errorCount;
		private IExportMessageProducer _producer;

		/// <summary>
		/// Creates a new RobustMessagePublisher.
		/// </summary>
		/// <param name="factory">The factory used to create an IExportMessageProducer. Is also used to recreate producers in case of errors.</param>
		/// <param name="maxErrors">The maximum number of exceptions to overcome before rethrowing. Must be 1 or above.</param>
		public RobustMessagePublisher(IExportMessageFactory factory, int maxErrors = 5)
		{
			if (maxErrors < 1) throw new ArgumentOutOfRangeException("MaxError must be greather than 0.");
			_factory = factory;
			_maxErrors = maxErrors;
		}

		/// <summary>
		/// Publish a DTO.
		/// </summary>
		/// <param name="exchange">Exchange to publish to.</param>
		/// <param name="queue">Queue to publish to.</param>
		/// <param name="dto">DTO to be publish.</param>
		/// <param name="replyTo">Queue where result should be returned.</param>
		/// <param name="compress">Whether to compress the text before publishing.</param>
		/// <param name="expirationMs">Message expiration time in ms </param>
		public void Publish<T>(String exchange, String queue, T dto, bool compress = false, String replyTo = null, Int32? expirationMs = null) where T : class, new()
		{
			executeRobustly(producer =>
			{
				producer.Publish(exchange, queue, dto, compress, replyTo, expirationMs);
				// The result is unused; it only lets Publish share the Func-based retry path.
				return true;
			});
		}

		/// <summary>
		/// Creates a temporary message queue on message broker.
		/// </summary>
		/// <param name="forceCleanup">If true it will clean old temporary queues before creating one.</param>
		/// <returns>Name of the temporary queue.</returns>
		public String CreateTempQueue(Boolean forceCleanup = true)
		{
			return executeRobustly(producer => producer.CreateTempQueue(forceCleanup));
		}

		/// <summary>
		/// Receives a message on a queue and tries to convert it to type given.
		/// </summary>
		/// <param name="queue">Name of queue to receive from.</param>
		/// <param name="timeoutMs">Number of ms to wait for message.</param>
		/// <param name="cancellationToken">Cancellation token to cancel the receive.</param>
		/// <returns>A message from the queue, or null.</returns>
		public T Receive<T>(String queue, Int32 timeoutMs, CancellationToken cancellationToken)
		{
			return executeRobustly(producer => producer.Receive<T>(queue, timeoutMs, cancellationToken));
		}

		private TResult executeRobustly<TResult>(Func<IExportMessageProducer, TResult> func)
		{
			// _errorCount is reset at the start of every call, so each call gets up to _maxErrors
			// passes regardless of errors seen by earlier calls.
			_errorCount = 0;
			for (var i = 0; i < _maxErrors; i++)
			{
				try
				{
					if (_producer == null)
					{
						_producer = _factory.CreateProducer();
					}
					return func(_producer); // attempt to do something with the producer

				}
				catch (TaskCanceledException) // these do not indicate problems
				{
					// Cancellation is passed on at once, without counting an error or dropping the
					// producer.
					throw;
				}
				catch (OperationCanceledException)
				{
					throw;
				}
				catch (TimeoutException)
				{
					// A timeout is not counted as an error and keeps the producer, but it still
					// uses up one pass of the loop.
					continue;
				}
				catch (Exception) // but all other exceptions do
				{
					_errorCount++;
					// producer is faulty, recreate it
					if (_producer != null)
					{
						disposeProducer();
					}

					// if we've decided to quit, throw original exception
					if (_errorCount > _maxErrors)
					{
						throw;
					}
					s_log.WarnFormat("Could not publish message. Trial {0} of {1}", i + 1, _maxErrors);
				}
			}
			throw new cyvivanConnectException("ws.export.error", "Could not export error.");
		}

		private void disposeProducer()
		{
			try
			{
				_producer.Dispose();
			}
			catch (Exception ex)
			{
				s_log.Warn("Could not dispose of producer properly.", ex);
			}
			finally
			{
				// Cleared even when Dispose throws, so the next attempt always builds a fresh
				// producer.
				_producer = null;
			}
		}

		private bool _disposed = false;

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// Dispose of any existing broker connections.
					disposeProducer();
				}

				// Note disposing has been done.
				_disposed = true;
			}
		}

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the flag is set here; the producer is left alone because it may already have been
		/// finalized.
		/// </summary>
		~RobustMessagePublisher()
		{
			Dispose(false);
		}
	}
}
