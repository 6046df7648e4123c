/*
 * Provides a generic EventArgs that carries one read-only value, plus extension methods that
 * invoke an event delegate only when it has subscribers.
 */
using System;

namespace cyvivan.Connect.ServiceInterface
{
    public class EventArgs<T> : EventArgs
    {
        private T m_value;

        public EventArgs(T value)
        {
            m_value = value;
        }

        public T Value
        {
            get
            {
                return m_value;
            }
        }
    }

    public static class EventExtensions
    {
        public static void RaiseEvent(this EventHandler @event, object sender, EventArgs e = null)
        {
            // The delegate arrives as a parameter copy, so the null check and the call see the
            // same invocation list even if handlers unsubscribe in between.
            if (@event != null)
            {
                // Handlers never receive null arguments, because a fresh EventArgs replaces a null
                // one.
                @event(sender, e ?? new EventArgs() );
            }
        }

        public static void RaiseEvent<T>(this EventHandler<T> @event, object sender, T e) where T : EventArgs
        {
            if (@event != null)
            {
                @event(sender, e);
            }
        }
    }
}
