// Stand-in of Java.Net: a TCP socket that really connects (the server reachability test).
using System;
using System.Threading.Tasks;

namespace Java.Net
{
    public abstract class SocketAddress : Java.Lang.Object { }

    public class InetSocketAddress : SocketAddress
    {
        public InetSocketAddress(string hostname, int port) { HostName = hostname; Port = port; }
        public string HostName { get; }
        public int Port { get; }
    }

    public class Socket : Java.Lang.Object
    {
        readonly System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();

        public async Task ConnectAsync(SocketAddress endpoint, int timeout)
        {
            var a = (InetSocketAddress)endpoint;
            var connect = client.ConnectAsync(a.HostName, a.Port);
            // A timeout of 0 fails at once here, whereas Java treats 0 as no timeout.
            if (await Task.WhenAny(connect, Task.Delay(timeout)) != connect)
                throw new SocketTimeoutException("failed to connect to " + a.HostName + " (port " + a.Port + ") after " + timeout + "ms");
            await connect;
        }

        public override void Dispose() => client.Dispose();
    }

    public class SocketTimeoutException : Java.Lang.Exception
    {
        public SocketTimeoutException(string message) : base(message) { }
    }
}
