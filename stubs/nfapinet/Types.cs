// Stand-in for the NetFilter SDK's .NET wrapper (nfapinet.dll): the callback interface,
// the connection structs, the filtering rule and the status/flag enums the program uses.
using System;

namespace nfapinet
{
    public enum NF_STATUS
    {
        NF_STATUS_SUCCESS = 0,
        NF_STATUS_FAIL = -1
    }

    [Flags]
    public enum NF_FILTERING_FLAG
    {
        NF_FILTER = 1,
        NF_INDICATE_CONNECT_REQUESTS = 2
    }

    public struct NF_TCP_CONN_INFO
    {
        public uint processId;
        public byte[] localAddress;
        public byte[] remoteAddress;
    }

    public struct NF_UDP_CONN_INFO
    {
        public uint processId;
        public byte[] localAddress;
    }

    public struct NF_UDP_CONN_REQUEST
    {
    }

    /// <summary>
    /// Holds only four of the rule's fields, whereas the real NF_RULE also carries protocol,
    /// process, direction, port and local-address fields.
    /// </summary>
    public class NF_RULE
    {
        public uint filteringFlag;
        public ushort ip_family;
        public byte[] remoteIpAddress;
        public byte[] remoteIpAddressMask;
    }

    public interface NF_EventHandler
    {
        void threadStart();
        void threadEnd();
        void tcpConnectRequest(ulong id, ref NF_TCP_CONN_INFO connInfo);
        void tcpConnected(ulong id, NF_TCP_CONN_INFO connInfo);
        void tcpClosed(ulong id, NF_TCP_CONN_INFO connInfo);
        void tcpReceive(ulong id, IntPtr buf, int len);
        void tcpSend(ulong id, IntPtr buf, int len);
        void tcpCanReceive(ulong id);
        void tcpCanSend(ulong id);
        void udpCreated(ulong id, NF_UDP_CONN_INFO connInfo);
        void udpConnectRequest(ulong id, ref NF_UDP_CONN_REQUEST connReq);
        void udpClosed(ulong id, NF_UDP_CONN_INFO connInfo);
        void udpReceive(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen);
        void udpSend(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen);
        void udpCanReceive(ulong id);
        void udpCanSend(ulong id);
    }
}
