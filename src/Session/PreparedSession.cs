/*
 * Adds the multicast, point-to-point and scan sockets on top of an initial session. Its constant
 * configuration and log storage are carried forward through the base constructor.
 */
using System.Diagnostics;
using System.Net.Sockets;

namespace Solribex.Discovery.UdpIPv4.Session
{
    internal record PreparedSession : InitialSession
    {
        /// <summary>
        /// The sockets are stored exactly as given; this record holds references only and never
        /// closes or disposes them.
        /// </summary>
        public PreparedSession(
            InitialSession initialSession, Socket multicastSocket, Socket ptpSocket, Socket scanSocket) :
            base(initialSession)
        {
            this.multicastSocket = multicastSocket;
            this.ptpSocket = ptpSocket;
            this.scanSocket = scanSocket;
        }

        public Socket MulticastSocket => multicastSocket;
        public Socket PtpSocket => ptpSocket;
        public Socket ScanSocket => scanSocket;

        /// <summary>
        /// Hidden from the debugger, like every backing field in this chain.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Socket multicastSocket;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Socket ptpSocket;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Socket scanSocket;
    }
}
