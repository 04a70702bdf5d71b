/*
 * Wraps one IPv4 UDP socket bound to a multicast group's port. Start binds the port, shared or
 * exclusive, and joins the group on the configured or default interface. Only then does it store
 * the socket and start a background receive loop. The loop hands each datagram to the handler
 * until Dispose closes the socket; that makes the pending Receive throw and ends the thread.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PaintDotNet.Lan
{
    public delegate void GroupMessageHandler(byte[] bytes, IPEndPoint remoteEnd);

    /// <summary>
    /// A LAN group: one UDP multicast group (GroupID, GroupPort). Start() binds the port, joins the
    /// group and hands every datagram it hears, with its sender, to the group's handler on a
    /// background thread. The local address the groups use is the App.config setting
    /// LANGroupLocalAddress; empty means the system's default interface.
    /// </summary>
    public abstract class LANGroup : IDisposable
    {
        private string groupID;
        private int groupPort;
        private bool reuseAddress;
        private GroupMessageHandler messageHandler;
        protected UdpClient groupClient = null;

        protected LANGroup(GroupMessageHandler messageHandler, string multicastAddress, int port, bool reuseAddress)
        {
            this.messageHandler = messageHandler;
            this.groupID = multicastAddress;
            this.groupPort = port;
            this.reuseAddress = reuseAddress;
        }

        public string GroupID
        {
            get
            {
                return this.groupID;
            }
        }

        public int GroupPort
        {
            get
            {
                return this.groupPort;
            }
        }

        public virtual void Start()
        {
            UdpClient client = new UdpClient(AddressFamily.InterNetwork);
            try
            {
                // ExclusiveAddressUse must be set before Bind. Sharing lets the big group run in
                // several instances on one machine, while exclusive binding makes a second bind on
                // the same port fail.
                client.ExclusiveAddressUse = !this.reuseAddress;
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, this.reuseAddress);
                client.Client.Bind(new IPEndPoint(IPAddress.Any, this.groupPort));

                string localAddress = ConfigurationManager.AppSettings["LANGroupLocalAddress"];
                // AppSettings gives null when the key is absent, so a missing setting and an empty
                // one both join on the default interface.
                if (String.IsNullOrEmpty(localAddress))
                {
                    client.JoinMulticastGroup(IPAddress.Parse(this.groupID));
                }
                else
                {
                    IPAddress localInterface = IPAddress.Parse(localAddress);
                    client.JoinMulticastGroup(IPAddress.Parse(this.groupID), localInterface);
                    // Joining with an interface only chooses where datagrams are received; this
                    // option also sends outgoing multicast through that interface.
                    client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localInterface.GetAddressBytes());
                }
            }
            catch
            {
                // Closing the socket keeps a failed Start from holding the port, and groupClient
                // stays null.
                client.Close();
                throw;
            }

            this.groupClient = client;
            Thread receiveThread = new Thread(new ThreadStart(ReceiveMessages));
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }

        public void MulticastMessage(string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            this.groupClient.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Parse(this.groupID), this.groupPort));
        }

        public virtual void Dispose()
        {
            if (this.groupClient != null)
            {
                this.groupClient.Close();
                this.groupClient = null;
            }
        }

        private void ReceiveMessages()
        {
            // The socket is copied locally because Dispose sets the field to null; the loop keeps
            // using this socket, whose Receive throws once it is closed.
            UdpClient client = this.groupClient;
            while (true)
            {
                IPEndPoint remoteEnd = new IPEndPoint(IPAddress.Any, 0);
                byte[] bytes;
                try
                {
                    bytes = client.Receive(ref remoteEnd);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    // Closed by Dispose.
                    return;
                }
                // This runs on the receive thread, not the UI thread. The next datagram is not
                // read until the handler returns, and exceptions thrown by the handler are not
                // caught here.
                this.messageHandler(bytes, remoteEnd);
            }
        }
    }
}
