// Stand-in for the NetFilter SDK's .NET wrapper (nfapinet.dll): NFAPI, the calls into the kernel driver.
// The driver is a device that is not rebuilt: the calls keep the handler and rules and answer success;
// nothing here ever invents traffic.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace nfapinet
{
    public static class NFAPI
    {
        private static readonly object sync = new object();
        private static readonly List<NF_RULE> rules = new List<NF_RULE>();
        private static NF_EventHandler handler;

        /// <summary>
        /// driverName is ignored and success is always returned here, whereas the real nf_init
        /// opens the named driver and fails when it cannot.
        /// </summary>
        public static NF_STATUS nf_init(string driverName, NF_EventHandler eventHandler)
        {
            lock (sync)
            {
                handler = eventHandler;
            }
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static void nf_free()
        {
            lock (sync)
            {
                handler = null;
            }
        }

        public static NF_STATUS nf_addRule(NF_RULE rule, int toHead)
        {
            lock (sync)
            {
                if (toHead != 0)
                {
                    rules.Insert(0, rule);
                }
                else
                {
                    rules.Add(rule);
                }
            }
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_deleteRules()
        {
            lock (sync)
            {
                rules.Clear();
            }
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static string nf_getProcessName(uint processId)
        {
            try
            {
                using (Process process = Process.GetProcessById((int)processId))
                {
                    return process.MainModule.FileName ?? "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static NF_STATUS nf_tcpSetConnectionState(ulong id, int suspended)
        {
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        /// <summary>
        /// The buffer goes nowhere here, whereas the real call hands the data on to the local side
        /// of the connection.
        /// </summary>
        public static NF_STATUS nf_tcpPostReceive(ulong id, IntPtr buf, int len)
        {
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_tcpPostSend(ulong id, IntPtr buf, int len)
        {
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_udpPostReceive(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options)
        {
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_udpPostSend(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options)
        {
            return NF_STATUS.NF_STATUS_SUCCESS;
        }
    }
}
