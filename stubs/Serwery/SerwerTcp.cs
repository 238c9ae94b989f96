// Part of the stand-ins in this folder (see README.md): listens on 127.0.0.1 at a free port and
// hands each connection to the stand-in on a thread of its own.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Atrapy
{
    public abstract class SerwerTcp : IDisposable
    {
        private readonly TcpListener nasluch = new TcpListener(IPAddress.Loopback, 0);

        public int Port { get; }

        protected SerwerTcp()
        {
            nasluch.Start();
            Port = ((IPEndPoint)nasluch.LocalEndpoint).Port;
            new Thread(Nasluchuj) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            nasluch.Stop();
        }

        protected abstract void Obsluz(TcpClient klient);

        private void Nasluchuj()
        {
            try
            {
                while (true)
                {
                    TcpClient klient = nasluch.AcceptTcpClient();
                    new Thread(() => Obsluz(klient)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }
    }
}
