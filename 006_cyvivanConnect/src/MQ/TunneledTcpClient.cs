using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RabbitMQ.Client;

namespace cyvivan.Connect.MQ
{
    /// <summary>
    /// TCP connection to the broker through an HTTP proxy: connects to the proxy, asks it with
    /// "CONNECT host:port" (basic authentication when a user name is given) for a tunnel to the
    /// broker, and then carries AMQP through that tunnel.
    /// </summary>
    public class TunneledTcpClient : ITcpClient
    {
        private readonly TcpClient _client;
        private readonly string _proxyHost;
        private readonly int _proxyPort;
        private readonly string _user;
        private readonly string _password;

        public TunneledTcpClient(AddressFamily addressFamily, string proxyHost, int proxyPort, string user, string password)
        {
            _client = new TcpClient(addressFamily);
            _proxyHost = proxyHost;
            _proxyPort = proxyPort;
            _user = user;
            _password = password;
        }

        public bool Connected => _client.Connected;

        public TimeSpan ReceiveTimeout
        {
            get => TimeSpan.FromMilliseconds(_client.ReceiveTimeout);
            set => _client.ReceiveTimeout = (int)value.TotalMilliseconds;
        }

        public Socket Client => _client.Client;

        public async Task ConnectAsync(string host, int port)
        {
            await _client.ConnectAsync(_proxyHost, _proxyPort).ConfigureAwait(false);

            var request = new StringBuilder()
                .Append($"CONNECT {host}:{port} HTTP/1.1\r\n")
                .Append($"Host: {host}:{port}\r\n");
            if (!string.IsNullOrEmpty(_user))
            {
                var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{_user}:{_password}"));
                request.Append($"Proxy-Authorization: Basic {credentials}\r\n");
            }
            request.Append("\r\n");

            var stream = _client.GetStream();
            var bytes = Encoding.ASCII.GetBytes(request.ToString());
            await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);

            // The proxy's answer is read byte by byte up to the empty line, so nothing of what the
            // broker sends afterwards is taken from the stream.
            var answer = new StringBuilder();
            var buffer = new byte[1];
            while (!answer.ToString().EndsWith("\r\n\r\n"))
            {
                if (await stream.ReadAsync(buffer, 0, 1).ConfigureAwait(false) == 0)
                    throw new IOException($"HTTP proxy {_proxyHost}:{_proxyPort} closed the connection.");
                answer.Append((char)buffer[0]);
            }

            var statusLine = answer.ToString().Split('\r')[0];
            var status = statusLine.Split(' ');
            if (status.Length < 2 || status[1] != "200")
                throw new IOException($"HTTP proxy {_proxyHost}:{_proxyPort} refused the tunnel to {host}:{port}: {statusLine}");
        }

        public NetworkStream GetStream() => _client.GetStream();

        public void Close() => _client.Close();

        public void Dispose() => ((IDisposable)_client).Dispose();
    }
}
