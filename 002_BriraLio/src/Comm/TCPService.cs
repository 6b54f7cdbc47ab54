/*
 * Accepts TCP clients on Addr and Port, then reads each client on its own background thread,
 * decoding bytes with the system default encoding and raising Receive once per read with the
 * client, its stream and the text. Stop stops the listener, which ends the accept loop through the
 * exception it catches; Stop does nothing before Start. Transmit writes text back in the same
 * encoding, so a handler can answer on the client it was given.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BriraLio.Comm
{
    /// <summary>
    /// Listens for TCP clients and serves each on a background thread, raising Receive with
    /// every text that arrives.
    /// </summary>
    public class TCPService
    {
        public delegate void GetCommandHandler(TcpClient client, NetworkStream stream, string Data);

        public event GetCommandHandler Receive;

        public string Addr { get; set; } = "127.0.0.1";
        public int Port { get; set; }

        private TcpListener Server;

        public void Start()
        {
            Server = new TcpListener(IPAddress.Parse(Addr), Port);
            Server.Start();
            Thread t = new Thread(AcceptLoop);
            t.IsBackground = true;
            t.Start(Server);
        }

        private void AcceptLoop(object server)
        {
            try
            {
                while (true)
                {
                    Thread t = new Thread(Serve);
                    t.IsBackground = true;
                    t.Start(((TcpListener)server).AcceptTcpClient());
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(object accepted)
        {
            TcpClient client = (TcpClient)accepted;
            // One decoder per client carries a multi-byte character split across two reads over to
            // the next read instead of garbling it.
            Decoder decoder = Encoding.Default.GetDecoder();
            byte[] buf = new byte[4096];
            // Sized by GetMaxCharCount so the chars from one full 4096-byte read always fit.
            char[] chars = new char[Encoding.Default.GetMaxCharCount(buf.Length)];
            try
            {
                NetworkStream stream = client.GetStream();
                int n;
                while ((n = stream.Read(buf, 0, buf.Length)) > 0)
                {
                    int count = decoder.GetChars(buf, 0, n, chars, 0);
                    // A read is not a message: one call may carry part of a line or several lines.
                    Receive?.Invoke(client, stream, new string(chars, 0, count));
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            client.Close();
        }

        public void Stop()
        {
            if (Server != null)
                Server.Stop();
        }

        public void Transmit(TcpClient client, string data)
        {
            byte[] bytes = Encoding.Default.GetBytes(data);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }
    }
}
