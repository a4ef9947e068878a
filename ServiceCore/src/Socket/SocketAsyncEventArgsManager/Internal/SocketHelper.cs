/*
 * Switches TCP keep-alive on a socket off, or on with an idle time and probe interval given in
 * seconds, which are packed into a 12-byte block for IOControl.
 */
using System.Net.Sockets;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager.Internal {
    internal static class SocketHelper {
        public static void SetKeepAlive(System.Net.Sockets.Socket socket, bool keepAlive = true, uint keepAliveTime = 7200, uint keepAliveInterval = 75) {
            if (!keepAlive) {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, false);
                return;
            }

            if (keepAliveTime <= 0) {
                throw new System.ArgumentOutOfRangeException("keepAliveTime");
            }

            if (keepAliveInterval <= 0)
            {
                throw new System.ArgumentOutOfRangeException("keepAliveInterval");
            }

            // The flag is always 1 after the checks; times go from seconds to milliseconds, so
            // 7200 becomes 7200000.
            ulong[] input = [(ulong)(keepAliveTime == 0 || keepAliveInterval == 0 ? 0 : 1), keepAliveTime * 1000, keepAliveInterval * 1000];
            byte[] opt = new byte[12];
            // Each value fills four little-endian bytes: 7200000 (0x6DDD00) gives 00 DD 6D 00 at
            // bytes 4 to 7.
            for (int i = 0; i < input.Length; i++)
            {
                opt[i * 4 + 3] = (byte)((input[i] >> 24) & 0xFF);
                opt[i * 4 + 2] = (byte)((input[i] >> 16) & 0xFF);
                opt[i * 4 + 1] = (byte)((input[i] >> 8) & 0xFF);
                opt[i * 4 + 0] = (byte)((input[i] >> 0) & 0xFF);
            }
            byte[] output = System.BitConverter.GetBytes(0);

            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            socket.IOControl(IOControlCode.KeepAliveValues, opt, output);
        }
    }
}
