// Stand-in for the NetFilter SDK's .NET wrapper (nfapinet.dll): NFUtil, the decoding of the
// Windows sockaddr_in / sockaddr_in6 byte arrays the driver hands over.
using System;
using System.Net;
using System.Net.Sockets;

namespace nfapinet
{
    public static class NFUtil
    {
        private const int AF_INET = 2;
        private const int AF_INET6 = 23;
        private const int SOCKADDR_IN_SIZE = 16;
        private const int SOCKADDR_IN6_SIZE = 28;

        public static SocketAddress convertAddress(byte[] sockaddr)
        {
            if (sockaddr == null || sockaddr.Length < 2)
            {
                return new SocketAddress(AddressFamily.InterNetwork, SOCKADDR_IN_SIZE);
            }

            int family = sockaddr[0] | (sockaddr[1] << 8);
            SocketAddress address;
            if (family == AF_INET && sockaddr.Length >= SOCKADDR_IN_SIZE)
            {
                address = new SocketAddress(AddressFamily.InterNetwork, SOCKADDR_IN_SIZE);
            }
            else if (family == AF_INET6 && sockaddr.Length >= SOCKADDR_IN6_SIZE)
            {
                address = new SocketAddress(AddressFamily.InterNetworkV6, SOCKADDR_IN6_SIZE);
            }
            else
            {
                return new SocketAddress(AddressFamily.InterNetwork, SOCKADDR_IN_SIZE);
            }

            // Bytes 0-1 (the family) are set by the constructor.
            for (int i = 2; i < address.Size; i++)
            {
                address[i] = sockaddr[i];
            }
            return address;
        }

        public static string addressToString(SocketAddress address)
        {
            if (address == null)
            {
                return "";
            }

            int port = (address[2] << 8) | address[3];
            if (address.Family == AddressFamily.InterNetwork && address.Size >= SOCKADDR_IN_SIZE)
            {
                return address[4] + "." + address[5] + "." + address[6] + "." + address[7] + ":" + port;
            }
            if (address.Family == AddressFamily.InterNetworkV6 && address.Size >= SOCKADDR_IN6_SIZE)
            {
                byte[] ip = new byte[16];
                for (int i = 0; i < 16; i++)
                {
                    ip[i] = address[8 + i];
                }
                return new IPAddress(ip).ToString() + ":" + port;
            }
            return "";
        }
    }
}
