/*
 * Polls a message client in a loop, groups each fetched set of messages by batch id, and passes
 * each group to a message handler, either merged into one combined message or one message at a
 * time. Each processed message then goes through HandleSingleResponse, which sends a response if
 * the client allows it and then acks or nacks the message. Run repeats until its token is
 * cancelled, and it waits the polling interval after every pass. SqlMessagingWorker supplies a
 * name and defaults the interval to the SQL client's constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using cyvivan.Connect.ServiceInterface;
using ServiceStack;
using ServiceStack.Logging;
using ServiceStack.Messaging;
using cyvivan.Connect.ServiceModel.Types;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.MessageService
{
    public abstract class PollingWorkerBase : IMessagingWorker
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(PollingWorkerBase));
        private readonly IMessageClient<IMessage> _messageClient;
        private readonly IMessageHandler<IMessage> _messageHandler;

        public abstract string Name { get; }
        /// <summary>
        /// Interval in milliseconds (30000 is 30 s), replaced by the constructor only when a
        /// positive value is given.
        /// </summary>
        protected int pollingIntervallMs = 30000;

        /// <summary>
        /// Leaves both dependencies null and the interval at its default.
        /// </summary>
        public PollingWorkerBase() { }
        public PollingWorkerBase(IMessageClient<IMessage> messageClient,
                                 IMessageHandler<IMessage> messageHandler,
                                 int? pollingIntervallMs = null)
        {
            _messageClient = messageClient;
            _messageHandler = messageHandler;

            // Null or non-positive values keep the default: 0 or -5 leave 30000, while 5000 sets
            // 5000.
            if ((pollingIntervallMs ?? 0) > 0)
            {
                this.pollingIntervallMs = pollingIntervallMs.Value;
            }
        }

        /// <summary>
        /// Hook with an empty body that subclasses can override.
        /// </summary>
        public virtual void Setup(CancellationToken token)
        {

        }

        public async Task Run(CancellationToken token)
        {
            // A token that is already cancelled is logged and thrown before any polling happens.
            if (token.IsCancellationRequested)
            {
                s_log.Info($"Subscription '{Name}' has been cancelled.");
                token.ThrowIfCancellationRequested();
            }

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // ToArray reads the fetched messages once before grouping. Non-batchable
                    // bodies get the empty key, and batch ids are compared ignoring case, so "ABC"
                    // and "abc" form one group.
                    var grouped = _messageClient.GetMessages(token).Safe().ToArray()
                                                .GroupBy(msg => msg.Body is IBatchableRequest batchable
                                                                    ? batchable.BatchId.WithDefault(string.Empty)
                                                                    : string.Empty,
                                                         StringComparer.OrdinalIgnoreCase);

                    foreach (var msgGroup in grouped)
                    {
                        // Empty or whitespace-only keys take the one-at-a-time path.
                        if (!string.IsNullOrWhiteSpace(msgGroup.Key))
                        {
                            ProcessBatchedMessages(msgGroup.ToArray());
                        }
                        else
                        {
                            ProcessRegularMessages(msgGroup.AsEnumerable(), token);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so it ends Run. Any other exception is only logged,
                    // and the loop goes on.
                    throw;
                }
                catch (Exception ex)
                {
                    s_log.Error($"Error during running loop for messaging worker '{Name}'", ex);
                }
                finally
                {
                    // Runs after every pass, failed ones included, so a failing source is polled
                    // again only at the interval pace. Cancelling the token during this wait
                    // throws out of Run.
                    await Task.Delay(pollingIntervallMs, token);
                }
            }
        }

        /// <summary>
        /// Its Body holds the array of merged request bodies.
        /// </summary>
        public class BatchedRequest : Message { }

        private void ProcessBatchedMessages(IMessage[] reqs)
        {
            try
            {
                foreach (var req in reqs)
                {
                    // Each attempt count is raised before merging, so the combined message carries
                    // the first message's raised count.
                    req.RetryAttempts++;
                }

                var mainRequest = reqs[0];
                // The array's element type is the first body's runtime type, so three bodies of
                // type X give an X[3]. A body that doesn't fit makes SetValue throw, and the catch
                // below handles that.
                var bodyArray = Array.CreateInstance(mainRequest.Body.GetType(), reqs.Length);
                for (var idx = 0; idx < reqs.Length; idx++)
                {
                    bodyArray.SetValue(reqs[idx].Body, idx);
                }

                var combinedMessage = new BatchedRequest
                {
                    Id = mainRequest.Id,
                    Options = mainRequest.Options,
                    RetryAttempts = mainRequest.RetryAttempts,
                    Body = bodyArray
                };

                var response = _messageHandler.ProcessMessage(combinedMessage);

                // Void handling is decided from the first body only.
                var isVoidResponse = mainRequest.Body is IReturnVoid;
                object[] responses = response as object[];
                // The batch fails if the handler returns an error, or if a non-void batch doesn't
                // get back an object array of matching length. For example, 3 requests with 2
                // responses give every request an invalidBatchResponse error.
                if (ServiceStack.HttpResultUtils.IsErrorResponse(response)
                    || (!isVoidResponse && (responses?.Length ?? 0) != reqs.Length))
                {
                    var errorMessage = "Size of batched response does not match request ...";

                    s_log.Error(errorMessage);

                    foreach (var req in reqs)
                    {
                        var responseError = new ErrorResponse
                        {
                            ResponseStatus = new ResponseStatus
                            {
                                ErrorCode = "invalidBatchResponse",
                                Message = errorMessage
                            }
                        };
                        HandleSingleResponse(req, responseError, true);
                    }
                }
                else
                {
                    for (var idx = 0; idx < reqs.Length; idx++)
                    {
                        var req = reqs[idx];
                        // Responses pair with requests by index. Void batches pass a null response
                        // for each request.
                        var res = isVoidResponse ? null : responses[idx];
                        bool isError = ServiceStack.HttpResultUtils.IsErrorResponse(res) || res.IsError();
                        HandleSingleResponse(req, res, isError);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the batch gives every request in the group the same error
                // response.
                s_log.Error($"An unexpected error occured while processing message for subscription '{Name}': {ex.Message}", ex);

                var errorResponse = new ErrorResponse
                {
                    ResponseStatus = ex.ToResponseStatus()
                };
                foreach (var req in reqs)
                {
                    HandleSingleResponse(req, errorResponse, true);
                }
            }
        }

        /// <summary>
        /// Handles messages one by one and checks for cancellation before each one.
        /// </summary>
        private void ProcessRegularMessages(IEnumerable<IMessage> requests,
                                            CancellationToken token)
        {
            foreach (var requestMessage in requests)
            {
                if (token.IsCancellationRequested)
                {
                    s_log.Info($"Subscription '{Name}' has been cancelled.");
                    // Throwing here stops the loop, so later messages in the group are not handled
                    // in this pass.
                    token.ThrowIfCancellationRequested();
                }

                try
                {
                    // The count includes this attempt by the time the response is handled.
                    requestMessage.RetryAttempts++;

                    var response = _messageHandler.ProcessMessage(requestMessage);

                    bool isError = ServiceStack.HttpResultUtils.IsErrorResponse(response) || response.IsError();
                    HandleSingleResponse(requestMessage, response, isError);
                }
                catch (Exception ex)
                {
                    s_log.Error($"An unexpected error occured while processing message for subscription '{Name}'.", ex);
                    // The exception becomes an error response, so the message still goes through
                    // the response and ack path.
                    var errorResponse = new ErrorResponse
                    {
                        ResponseStatus = ex.ToResponseStatus()
                    };
                    HandleSingleResponse(requestMessage, errorResponse, true);
                }
            }
        }

        /// <summary>
        /// A response is sent only when the client allows it. A message is nacked only when it is
        /// an error and the client allows retrials. Otherwise it is acked, so an error without
        /// retrials is acked just like a success.
        /// </summary>
        private void HandleSingleResponse(IMessage requestMessage, object responseMessage, bool isError)
        {
            if (_messageClient.CanSendResponse(requestMessage, responseMessage))
            {
                _messageClient.SendResponse(requestMessage, responseMessage);
            }

            if (isError && _messageClient.AllowRetrials(requestMessage))
            {
                _messageClient.Nack(requestMessage);
            }
            else
            {
                _messageClient.Ack(requestMessage);
            }
        }
    }

    public class SqlMessagingWorker : PollingWorkerBase
    {
        public override string Name => "SQL-base message queue";

        /// <summary>
        /// A null interval passes SqlMessageClient.POLLING_INTERVAL, and the base class still
        /// ignores non-positive values.
        /// </summary>
        public SqlMessagingWorker(ILocalMessageClient messageClient,
                                  IMessageHandler<IMessage> handler,
                                  int? pollingIntervallMs = null) : base(messageClient, handler, pollingIntervallMs ?? SqlMessageClient.POLLING_INTERVAL)
        {
        }
    }
}
