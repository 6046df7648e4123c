/*
 * An observable, disposable source of INotification values that also accepts notifications through
 * Notify.
 */
using System;
using System.Collections.Concurrent;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface INotificationManager : IObservable<INotification>, IDisposable
    {
        void Notify(INotification message);
    }
}
