/*
 * Event data for a TCP server status change, with an optional client count that stays 0 when the
 * one-argument constructor is used.
 */
using Common.Abstractions;
using System.IO.Compression;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager
{
    /// <summary>
    /// tcp server实例状态
    /// </summary>
    public class TcpServerStatusChanged(TcpServerStatusChanged.TcpServerStatus status) : System.EventArgs()
    {
        public TcpServerStatusChanged(TcpServerStatus status, int clientCount) : this(status) {
            ClientCount = clientCount;
        }

        /// <summary>
        /// Values are Listening 0, Accepted 1 and Stop 3; 2 is not assigned.
        /// </summary>
        public enum TcpServerStatus
        {
            /// <summary>
            /// 正在监听
            /// </summary>
            Listening,
            /// <summary>
            /// 已接受连接
            /// </summary>
            Accepted,
            /// <summary>
            /// 已停止
            /// </summary>
            Stop = 3
        }

        [method: System.Diagnostics.CodeAnalysis.SuppressMessage("Major Bug", "S3877:Exceptions should not be thrown from unexpected methods", Justification = "边界检查")]
        public TcpServerStatus Status { get; } = status;
        /// <summary>
        /// Set only by the two-argument constructor; TcpServer passes the live client count after
        /// each accept and each disconnect.
        /// </summary>
        public int ClientCount { get; }
    }
}
