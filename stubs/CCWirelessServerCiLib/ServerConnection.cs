// Stand-in for ServerConnection of CCWirelessServerCiLib, the CC Wireless Server's client library,
// which can't be had. It holds only the constructor that CCWirelessServerToolsBase calls and keeps
// the connected TcpClient it is given; it speaks none of the server's protocol.
using System.Net.Sockets;

namespace CCWirelessServerCiLib
{
    public class ServerConnection
    {
        private readonly TcpClient _Client;

        public ServerConnection(TcpClient client)
        {
            _Client = client;
        }
    }
}
