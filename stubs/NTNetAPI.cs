// Stand-in for the client library of the network USB-key licence server, which can't be had.
// NTNetConnect really opens a TCP connection to the server's address; as the server it stands in
// for holds no key, NTNetFind always answers "not found" and NTNetLogin always refuses, so the
// licence check never passes through this stand-in.
using System.Net.Sockets;

namespace PaintDotNet
{
    public static class NTNetAPI
    {
        private const int NTNET_OK = 0;
        private const int NTNET_CONNECT_FAILED = 1;
        private const int NTNET_DEVICE_NOT_FOUND = 5;
        private const int NTNET_LOGIN_REFUSED = 6;

        private static TcpClient connection;

        public static int NTNetConnect(string host, int port)
        {
            NTNetDisConnect();
            try
            {
                connection = new TcpClient();
                connection.Connect(host, port);
                return NTNET_OK;
            }
            catch (System.Exception e) when (e is SocketException || e is System.ArgumentException)
            {
                NTNetDisConnect();
                return NTNET_CONNECT_FAILED;
            }
        }

        public static int NTNetFind(string deviceName)
        {
            return NTNET_DEVICE_NOT_FOUND;
        }

        public static int NTNetLogin(string password)
        {
            return NTNET_LOGIN_REFUSED;
        }

        public static void NTNetDisConnect()
        {
            if (connection != null)
            {
                connection.Close();
                connection = null;
            }
        }
    }
}
