/*
 * Sets how many idle SocketAsyncEventArgs the pool keeps, 1000 by default.
 */
namespace ServiceCore.Socket.SocketAsyncEventArgsManager
{
    public class SAEAManagerOption
    {
        public int DefaultSAEACount { get; set; } = 1000;
    }
}
