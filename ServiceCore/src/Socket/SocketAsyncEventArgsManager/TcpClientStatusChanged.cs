/*
 * Event data carrying the one status a TCP client reports on each change, fixed at construction;
 * TcpClient raises Connecting, Connected, ReConnecting and DisConnected with it.
 */
using Common.Abstractions;
using System;
using System.Linq;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager
{
    /// <summary>
    /// tcp client实例状态
    /// </summary>
    public class TcpClientStatusChanged(TcpClientStatusChanged.TcpClientStatus status) : EventArgs()
    {
        /// <summary>
        /// DisConnected is 0 and so the enum's default; the others follow as 1 to 3.
        /// </summary>
        public enum TcpClientStatus
        {
            /// <summary>
            /// 断开连接
            /// </summary>
            DisConnected,
            /// <summary>
            /// 已连接
            /// </summary>
            Connected,
            /// <summary>
            /// 正在连接
            /// </summary>
            Connecting,
            /// <summary>
            /// 正在重连
            /// </summary>
            ReConnecting
        }

        [method: System.Diagnostics.CodeAnalysis.SuppressMessage("Major Bug", "S3877:Exceptions should not be thrown from unexpected methods", Justification = "边界检查")]
        public TcpClientStatus Status { get; } = status;
    }
}
