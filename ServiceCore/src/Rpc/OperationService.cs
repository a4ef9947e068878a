using Common.Rpc.Grpc.Command;
using Grpc.Core;
using System.Threading.Tasks;

namespace ServiceCore.Rpc
{
    /// <summary>
    /// The command service: every Invoke is carried out by InvokeCommandExecutor.
    /// </summary>
    internal class OperationService : Operation.OperationBase
    {
        private readonly InvokeCommandExecutor executor;

        public OperationService(InvokeCommandExecutor executor)
        {
            this.executor = executor;
        }

        public override Task<CommandResult> Invoke(CommandRequest request, ServerCallContext context) => executor.Execute(request, context);
    }
}
