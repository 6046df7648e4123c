/*
 * Creates export producers over one shared RabbitMQ ConnectionFactory. Each CreateProducer call
 * returns a new producer, and Dispose releases nothing, so the factory stays with its owner.
 */
using RabbitMQ.Client;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.MqMessageService
{
    class MqExportFactory : IExportMessageFactory
    {
        private ConnectionFactory _connectionFactory;

        public MqExportFactory(ConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public IExportMessageProducer CreateProducer()
        {
            return new MqExportMessageProducer(_connectionFactory);
        }

        public void Dispose()
        {
        }
    }
}
