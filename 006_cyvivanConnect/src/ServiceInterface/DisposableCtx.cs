using System;

namespace cyvivan.Connect.ServiceInterface {

    /// <summary>
    /// A disposable container to hold any object. You can add an ondispose event handler af you want, but
    /// you don't have to. This means this could be also used as a simple wrapper class for any object.
    /// </summary>
    public class DisposableCtx<T>: IDisposable {

        /// <summary>
        /// Optional action run on Dispose. When it is null, Dispose does nothing.
        /// </summary>
        private readonly Action _onDispose;

        public T Value { get; }
        public DisposableCtx(T value, Action onDispose = null) {
            Value = value;
            _onDispose = onDispose;
        }

        /// <summary>
        /// Each call to Dispose runs the action again, since nothing guards against repeated calls.
        /// </summary>
        public void Dispose() {
            _onDispose?.Invoke();
        }
    }
}
