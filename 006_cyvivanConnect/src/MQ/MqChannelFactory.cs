using System;
using System.Threading;
using RabbitMQ.Client;

namespace cyvivan.Connect.MQ
{
    /// <summary>
    /// Holds one broker connection, opened when the factory is created, and hands out channels
    /// (<see cref="IModel"/>) on it. The connection is closed on <see cref="Dispose"/> or when the
    /// token is cancelled.
    /// </summary>
    public class MqChannelFactory : IDisposable
    {
        private readonly CancellationToken _cancellationToken;
        private readonly CancellationTokenRegistration _registration;
        private IConnection _connection;

        public MqChannelFactory(ConnectionFactory connectionFactory, CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _connection = connectionFactory.CreateConnection();
            _registration = cancellationToken.Register(Dispose);
        }

        /// <summary>
        /// A new channel on the shared connection; a channel is not thread-safe, so each user keeps
        /// its own.
        /// </summary>
        public IModel CreateChannel()
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var connection = _connection ?? throw new ObjectDisposedException(nameof(MqChannelFactory));
            return connection.CreateModel();
        }

        public void Dispose()
        {
            var connection = Interlocked.Exchange(ref _connection, null);
            if (connection != null)
            {
                _registration.Dispose();
                connection.Dispose();
            }
        }
    }
}
