using ServiceCore.DataStoreage;
using System.Threading.Tasks;

namespace ServiceCore.VsPortIO.Handlers
{
    /// <summary>
    /// One link of a port's channel: serial data goes down the chain (next), network data comes
    /// back up (prev).
    /// </summary>
    internal interface IHandler
    {
        void AddNext(IHandler next);
        void SetPrev(IHandler prev);
        Task Start(StartContext context);
        Task Stop();
        void ChangeGlobalChannelParams(ChannelParams globalParams);
        Task ExecNext(NextHandlerContext context);
        Task ExecPrev(PrevHandlerContext context);
    }
}
