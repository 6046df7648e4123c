/*
 * Extends the ServiceStack IMessageClient with three operations: editing pending messages, reading
 * mails by a long data context id, and publishing an item with options.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ServiceStack.Messaging;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface ILocalMessageClient : IMessageClient<IMessage>
    {
        /// <summary>
        /// Takes an expression filter over T, one action on T and one action on a
        /// SqlMessageQueueItem, and returns an int. T must implement IHasId of int.
        /// </summary>
        int EditPendingMessage<T>(Expression<Func<T, bool>> filter, Action<T> updateEntity, Action<SqlMessageQueueItem> updateJob) where T : ServiceStack.Model.IHasId<int>;
        List<SendEmail> GetMails(long dataContextId);
        /// <summary>
        /// options defaults to null.
        /// </summary>
        void Publish<T>(T item, PulishOptions options = null);
    }
}
