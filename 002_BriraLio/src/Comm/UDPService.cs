/*
 * Binds a UdpClient to Addr, or to every local address when UseAllAddr is set, and receives
 * datagrams on a background thread, raising Receive with the sender's end point and the text
 * decoded with the system default encoding. Stop closes the client, which ends the receive loop
 * through the exception it catches. Transmit sends from a new, unbound client each time, so its
 * datagrams leave from a port other than Port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BriraLio.Comm
{
    /// <summary>
    /// Receives UDP datagrams as text on a background thread and sends text datagrams.
    /// </summary>
    public class UDPService
    {
        public delegate void GetCommandHandler(IPEndPoint groupEP, string data);

        /// <summary>
        /// Raised on the receiving thread with the sender's end point and the text.
        /// </summary>
        public event GetCommandHandler Receive;

        public string Addr { get; set; } = "127.0.0.1";
        public int Port { get; set; }
        public bool UseAllAddr { get; set; }

        private UdpClient Client;

        public void Start()
        {
            IPAddress ip = UseAllAddr ? IPAddress.Any : IPAddress.Parse(Addr);
            Client = new UdpClient(new IPEndPoint(ip, Port));
            Thread t = new Thread(ReceiveLoop);
            t.IsBackground = true;
            t.Start(Client);
        }

        private void ReceiveLoop(object client)
        {
            UdpClient udp = (UdpClient)client;
            try
            {
                while (true)
                {
                    // Reset each turn; Receive fills it with the sender, which a handler can use
                    // as the address to answer.
                    IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = udp.Receive(ref groupEP);
                    Receive?.Invoke(groupEP, Encoding.Default.GetString(data));
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public void Stop()
        {
            if (Client != null)
                Client.Close();
            // Clearing Client makes a second Stop do nothing.
            Client = null;
        }

        public void Transmit(string addr, int port, string data, bool broadcast)
        {
            using (UdpClient udp = new UdpClient())
            {
                udp.EnableBroadcast = broadcast;
                byte[] bytes = Encoding.Default.GetBytes(data);
                udp.Send(bytes, bytes.Length, addr, port);
            }
        }
    }
}
