/*
 * Event data holding one UDP server status, Start or Stop, fixed at construction.
 */
using Common.Abstractions;
using System;
using System.Linq;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager
{
    public class UdpServerStatusChanged(UdpServerStatusChanged.UdpServerStatus status) : EventArgs()
    {
        /// <summary>
        /// Start is 0 and so the default value; Stop is 1.
        /// </summary>
        public enum UdpServerStatus
        {
            Start,
            Stop
        }

        [method: System.Diagnostics.CodeAnalysis.SuppressMessage("Major Bug", "S3877:Exceptions should not be thrown from unexpected methods", Justification = "边界检查")]
        public UdpServerStatus Status { get; } = status;
    }
}
