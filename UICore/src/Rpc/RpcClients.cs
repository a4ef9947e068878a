/*
 * Typed fronts over the service's generated gRPC clients. RpcClientManager builds one of each on
 * its channel's call invoker and hands them out, so all four share one connection. Most methods
 * pass the request and cancellation token straight through. Those returning
 * AsyncUnaryCall<CommandResult> leave awaiting and checking the outcome to the caller, while those
 * returning Task<T> go through Payload<T>() and complete with a typed reply. RpcUserClient awaits
 * each of its calls itself in Reply, where a numeric "state" trailer becomes
 * RpcInvokeExtensionException.
 */
using Common.Abstractions;
using Common.Exceptions;
using Common.Models.APIResult;
using Common.Rpc.Grpc.Command;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.User;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using System.Threading;
using System.Threading.Tasks;

namespace UICore.Rpc
{
    /// <summary>
    /// The service's command entry ("switch_mode", "reload lang", backup and restore, ...).
    /// </summary>
    public class RpcCommandClient
    {
        /// <summary>
        /// Generated Operation client built on the shared call invoker; every command request goes
        /// through it unchanged.
        /// </summary>
        private readonly Operation.OperationClient client;

        /// <summary>
        /// Internal, so outside this assembly the client is obtained from RpcClientManager rather
        /// than constructed.
        /// </summary>
        internal RpcCommandClient(CallInvoker callInvoker) => client = new Operation.OperationClient(callInvoker);

        /// <summary>
        /// Returns the pending call, not its result. The caller awaits it and can also read
        /// headers, trailers or status from the same object, and the token cancels the rpc.
        /// </summary>
        public AsyncUnaryCall<CommandResult> InvokeAsync(CommandRequest request, CancellationToken cancellationToken = default)
            => client.InvokeAsync(request, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Local virtual ports. Calls used with Ok() give the raw CommandResult call; the others give
    /// the reply the service packed into it.
    /// </summary>
    public class RpcLanDeviceClient
    {
        /// <summary>
        /// Generated LAN device client; the methods below forward to it one to one.
        /// </summary>
        private readonly LanDeviceCommand.LanDeviceCommandClient lan;

        /// <summary>
        /// Internal for the same reason as RpcCommandClient: instances come from the manager that
        /// owns the channel.
        /// </summary>
        internal RpcLanDeviceClient(CallInvoker callInvoker) => lan = new LanDeviceCommand.LanDeviceCommandClient(callInvoker);

        /// <summary>
        /// Add, edit and delete return the bare call, so a failure shows only once the caller
        /// awaits it.
        /// </summary>
        public AsyncUnaryCall<CommandResult> AddVsPortChannelAsync(VsPortChannelRequest request, CancellationToken cancellationToken = default)
            => lan.AddVsPortChannelAsync(request, cancellationToken: cancellationToken);

        public AsyncUnaryCall<CommandResult> EditVsPortChannelAsync(EditVsPortChannelRequest request, CancellationToken cancellationToken = default)
            => lan.EditVsPortChannelAsync(request, cancellationToken: cancellationToken);

        public AsyncUnaryCall<CommandResult> DeleteVsPortChannelByNamesAsync(DeleteVsPortChannelByNamesRequest request, CancellationToken cancellationToken = default)
            => lan.DeleteVsPortChannelByNamesAsync(request, cancellationToken: cancellationToken);

        /// <summary>
        /// Asynchronous despite the name: the rpc starts at once, and the returned call must be
        /// awaited to learn the outcome.
        /// </summary>
        public AsyncUnaryCall<CommandResult> ResetCounter(ResetCounterRequest request, CancellationToken cancellationToken = default)
            => lan.ResetCounterAsync(request, cancellationToken: cancellationToken);

        public AsyncUnaryCall<CommandResult> SetGlobalChannelParams(SetGlobalChannelParamsRequest request, CancellationToken cancellationToken = default)
            => lan.SetGlobalChannelParamsAsync(request, cancellationToken: cancellationToken);

        /// <summary>
        /// Takes Empty because there is a single global set; the Task completes with the model
        /// itself rather than a CommandResult.
        /// </summary>
        public Task<SetGlobalChannelParamsRpcModel> GetGlobalChannelParams(Empty request, CancellationToken cancellationToken = default)
            => lan.GetGlobalChannelParamsAsync(request, cancellationToken: cancellationToken).Payload<SetGlobalChannelParamsRpcModel>();

        /// <summary>
        /// The request carries the paging; the reply comes typed, unlike the raw calls above.
        /// </summary>
        public Task<QueryVsPortsByPageRequestResult> QueryVsPortsByPageAsync(QueryVsPortsByPageRequest request, CancellationToken cancellationToken = default)
            => lan.QueryVsPortsByPageAsync(request, cancellationToken: cancellationToken).Payload<QueryVsPortsByPageRequestResult>();

        /// <summary>
        /// LAN ports are looked up by MAC, where the cloud client below looks them up by serial
        /// number.
        /// </summary>
        public Task<QueryVsPortsByMacRequestResult> QueryVsPortsByMacAsync(QueryVsPortsByMacRequest request, CancellationToken cancellationToken = default)
            => lan.QueryVsPortsByMacAsync(request, cancellationToken: cancellationToken).Payload<QueryVsPortsByMacRequestResult>();
    }

    /// <summary>
    /// Cloud virtual ports and the cloud APIs the service calls for the client. Calls used with
    /// Ok() give the raw CommandResult call; the others give the reply the service packed into it.
    /// </summary>
    public class RpcCloudDeviceClient
    {
        /// <summary>
        /// Generated cloud device client; each method below forwards to it.
        /// </summary>
        private readonly CloudDeviceCommand.CloudDeviceCommandClient cloud;

        /// <summary>
        /// Internal, so the client is obtained from RpcClientManager and shares its call invoker.
        /// </summary>
        internal RpcCloudDeviceClient(CallInvoker callInvoker) => cloud = new CloudDeviceCommand.CloudDeviceCommandClient(callInvoker);

        /// <summary>
        /// Same request type as the LAN add, sent to the cloud rpc instead.
        /// </summary>
        public AsyncUnaryCall<CommandResult> AddVsPortChannelAsync(VsPortChannelRequest request, CancellationToken cancellationToken = default)
            => cloud.AddVsPortChannelAsync(request, cancellationToken: cancellationToken);

        /// <summary>
        /// Opens the duplex session of one cloud serial channel (rpc AddSingleVsPortChannel).
        /// </summary>
        public AsyncDuplexStreamingCall<AddSingleVsPortChannelRequest, CommandResult> AddSingleVsPortChannelRequest()
            => cloud.AddSingleVsPortChannel();

        /// <summary>
        /// Sends only the index and keeps only the Created flag of the reply. No token is taken, so
        /// the call runs until the service answers or fails.
        /// </summary>
        public async Task<bool> CheckSingelVsPortCreatedAsync(int index)
            => (await cloud.CheckSingelVsPortCreatedAsync(new CheckSingelVsPortCreatedRequest { Index = index }).Payload<CheckSingelVsPortCreatedRequestResult>()).Created;

        /// <summary>
        /// Same index as the check above, but returns the whole port model; also without a
        /// cancellation token.
        /// </summary>
        public Task<VsPortRpcModel> GetSingelVsPortAsync(int index)
            => cloud.GetSingelVsPortAsync(new GetSingelVsPortRequest { Index = index }).Payload<VsPortRpcModel>();

        /// <summary>
        /// Deletion and the counter and global-parameter calls mirror the LAN client and likewise
        /// return the bare call.
        /// </summary>
        public AsyncUnaryCall<CommandResult> DeleteVsPortChannelByNamesAsync(DeleteVsPortChannelByNamesRequest request, CancellationToken cancellationToken = default)
            => cloud.DeleteVsPortChannelByNamesAsync(request, cancellationToken: cancellationToken);

        public AsyncUnaryCall<CommandResult> ResetCounter(ResetCounterRequest request, CancellationToken cancellationToken = default)
            => cloud.ResetCounterAsync(request, cancellationToken: cancellationToken);

        public AsyncUnaryCall<CommandResult> SetGlobalChannelParams(SetGlobalChannelParamsRequest request, CancellationToken cancellationToken = default)
            => cloud.SetGlobalChannelParamsAsync(request, cancellationToken: cancellationToken);

        public Task<QueryVsPortsByPageRequestResult> QueryVsPortsByPageAsync(QueryVsPortsByPageRequest request, CancellationToken cancellationToken = default)
            => cloud.QueryVsPortsByPageAsync(request, cancellationToken: cancellationToken).Payload<QueryVsPortsByPageRequestResult>();

        public Task<QueryVsPortsBySnRequestResult> QueryVsPortsBySnAsync(QueryVsPortsBySnRequest request, CancellationToken cancellationToken = default)
            => cloud.QueryVsPortsBySnAsync(request, cancellationToken: cancellationToken).Payload<QueryVsPortsBySnRequestResult>();

        /// <summary>
        /// Each CloudApi_ method asks the service to call the cloud for the client and completes
        /// with the typed reply.
        /// </summary>
        public Task<CloudApi_GetAllDeviceListRequestResult> CloudApi_GetAllDeviceListAsync(CloudApi_GetAllDeviceListRequest request, CancellationToken cancellationToken = default)
            => cloud.CloudApi_GetAllDeviceListAsync(request, cancellationToken: cancellationToken).Payload<CloudApi_GetAllDeviceListRequestResult>();

        public Task<CloudApi_GetAllProjectsResult> CloudApi_GetAllProjectsAsync(CloudApi_GetAllProjectsRequest request, CancellationToken cancellationToken = default)
            => cloud.CloudApi_GetAllProjectsAsync(request, cancellationToken: cancellationToken).Payload<CloudApi_GetAllProjectsResult>();

        public Task<CloudApi_GetDeviceTemplResult> CloudApi_GetDeviceTemplAsync(CloudApi_GetDeviceTemplRequest request, CancellationToken cancellationToken = default)
            => cloud.CloudApi_GetDeviceTemplAsync(request, cancellationToken: cancellationToken).Payload<CloudApi_GetDeviceTemplResult>();

        public Task<CloudApi_GetTransGroupRequestResult> CloudApi_GetTransGroupAsync(CloudApi_GetTransGroupRequest request, CancellationToken cancellationToken = default)
            => cloud.CloudApi_GetTransGroupAsync(request, cancellationToken: cancellationToken).Payload<CloudApi_GetTransGroupRequestResult>();

        /// <summary>
        /// Adding a transfer group returns the bare call, so its outcome is checked by the caller.
        /// </summary>
        public AsyncUnaryCall<CommandResult> CloudApi_AddTransGroupAsync(CloudApi_AddTransGroupRequest request, CancellationToken cancellationToken = default)
            => cloud.CloudApi_AddTransGroupAsync(request, cancellationToken: cancellationToken);

        /// <summary>
        /// Adding a device likewise returns the bare call for the caller to await and check.
        /// </summary>
        public AsyncUnaryCall<CommandResult> AddDeviceAsync(AddDeviceRequest request, CancellationToken cancellationToken = default)
            => cloud.AddDeviceAsync(request, cancellationToken: cancellationToken);

        /// <summary>
        /// Paged device listing; the reply comes typed.
        /// </summary>
        public Task<LoadDevByPageRequestResult> LoadDevByPageAsync(LoadDevByPageRequest request, CancellationToken cancellationToken = default)
            => cloud.LoadDevByPageAsync(request, cancellationToken: cancellationToken).Payload<LoadDevByPageRequestResult>();

        public Task<LoadDevSPRequestResult> LoadDevSPAsync(LoadDevSPRequest request, CancellationToken cancellationToken = default)
            => cloud.LoadDevSPAsync(request, cancellationToken: cancellationToken).Payload<LoadDevSPRequestResult>();

        /// <summary>
        /// Two separate polling-status queries, one of them for a device being edited; each has its
        /// own request and reply type.
        /// </summary>
        public Task<GetDevicePollingStatusRequestResult> GetDevicePollingStatusAsync(GetDevicePollingStatusRequest request, CancellationToken cancellationToken = default)
            => cloud.GetDevicePollingStatusAsync(request, cancellationToken: cancellationToken).Payload<GetDevicePollingStatusRequestResult>();

        public Task<GetEditDevicePollingStatusRequestResult> GetEditDevicePollingStatusAsync(GetEditDevicePollingStatusRequest request, CancellationToken cancellationToken = default)
            => cloud.GetEditDevicePollingStatusAsync(request, cancellationToken: cancellationToken).Payload<GetEditDevicePollingStatusRequestResult>();

        public Task<LoadGroupByPageRequestResult> LoadGroupByPageAsync(LoadGroupByPageRequest request, CancellationToken cancellationToken = default)
            => cloud.LoadGroupByPageAsync(request, cancellationToken: cancellationToken).Payload<LoadGroupByPageRequestResult>();

        /// <summary>
        /// The Check methods give their typed reply, from which the caller reads the answer.
        /// </summary>
        public Task<CheckDeviceTemplateSerialProtocolRequestResult> CheckDeviceTemplateSerialProtocolAsync(CheckDeviceTemplateSerialProtocolRequest request, CancellationToken cancellationToken = default)
            => cloud.CheckDeviceTemplateSerialProtocolAsync(request, cancellationToken: cancellationToken).Payload<CheckDeviceTemplateSerialProtocolRequestResult>();

        public Task<CheckDeviceHasTemplateRequestResult> CheckDeviceHasTemplateAsync(CheckDeviceHasTemplateRequest request, CancellationToken cancellationToken = default)
            => cloud.CheckDeviceHasTemplateAsync(request, cancellationToken: cancellationToken).Payload<CheckDeviceHasTemplateRequestResult>();

        public Task<CheckIsTransProtocolRequestResult> CheckIsTransProtocolAsync(CheckIsTransProtocolRequest request, CancellationToken cancellationToken = default)
            => cloud.CheckIsTransProtocolAsync(request, cancellationToken: cancellationToken).Payload<CheckIsTransProtocolRequestResult>();

        public Task<CheckDeviceRegisterRequestResult> CheckDeviceRegisterAsync(CheckDeviceRegisterRequest request, CancellationToken cancellationToken = default)
            => cloud.CheckDeviceRegisterAsync(request, cancellationToken: cancellationToken).Payload<CheckDeviceRegisterRequestResult>();
    }

    /// <summary>
    /// Cloud login, logout and the remembered users; these rpcs return their replies directly.
    /// An error the service reports (its "state" trailer) comes as RpcInvokeExtensionException, as
    /// from a device command, so that its text is localized; a transport fault stays RpcException.
    /// </summary>
    public class RpcUserClient
    {
        /// <summary>
        /// Generated user client; every rpc on it except AutoLoginGetCurrentUser is awaited through
        /// Reply.
        /// </summary>
        private readonly UserCommand.UserCommandClient user;

        /// <summary>
        /// Internal, so the client is obtained from RpcClientManager with the shared call invoker.
        /// </summary>
        internal RpcUserClient(CallInvoker callInvoker) => user = new UserCommand.UserCommandClient(callInvoker);

        /// <summary>
        /// Each method starts its rpc and hands the call to Reply, so all of them report service
        /// errors the same way.
        /// </summary>
        public Task<LoginByPasswordToMpResult> LoginByPasswordToMpAsync(LoginByPasswordToMpRequest request) => Reply(user.LoginByPasswordToMpAsync(request));

        public Task<LoginByVercodeToMpResult> LoginByVercodeToMpAsync(LoginByVercodeToMpRequest request) => Reply(user.LoginByVercodeToMpAsync(request));

        public Task<SendVerificationCodeResult> SendVerificationCodeAsync(SendVerificationCodeRequest request) => Reply(user.SendVerificationCodeAsync(request));

        public Task<LoginByPasswordReply> LoginByPasswordAsync(LoginByPasswordRequest request) => Reply(user.LoginByPasswordAsync(request));

        /// <summary>
        /// Logout and the remembered-user save and remove answer with Empty; awaiting them is still
        /// needed to see a failure.
        /// </summary>
        public Task<Empty> LogoutAsync() => Reply(user.LogoutAsync(new Empty()));

        public Task<AutoLoginLoadUsersResult> AutoLoginLoadUsersAsync() => Reply(user.AutoLoginLoadUsersAsync(new Empty()));

        public Task<Empty> AutoLoginSaveUserAsync(AutoLoginSaveUserRequest request) => Reply(user.AutoLoginSaveUserAsync(request));

        public Task<Empty> AutoLoginRemoveUserAsync(AutoLoginRemoveUserRequest request) => Reply(user.AutoLoginRemoveUserAsync(request));

        /// <summary>
        /// Awaits a unary call and converts a service-reported error, leaving every other exception
        /// as it is.
        /// </summary>
        private static async Task<T> Reply<T>(AsyncUnaryCall<T> call)
        {
            try
            {
                // ConfigureAwait(false) means the continuation need not return to the caller's
                // synchronization context.
                return await call.ResponseAsync.ConfigureAwait(false);
            }
            catch (RpcException ex) when (int.TryParse(ex.Trailers.GetValue("state"), out var state))
            {
                // Reached only when the "state" trailer is present and parses as an integer; a
                // missing or non-numeric trailer makes the filter false, and the RpcException
                // propagates unchanged. For example, trailer "12" gives
                // RpcInvokeExtensionException(12, detail).
                throw new RpcInvokeExtensionException(state, ex.Status.Detail);
            }
        }

        /// <summary>
        /// The user the service holds, as the login result class of its kind, so that
        /// RpcUserManager can keep its token current; null when there is none.
        /// </summary>
        public async Task<ILoggedUser> AutoLoginGetCurrentUserAsync()
        {
            // Awaited directly rather than through Reply, so an error here stays an RpcException.
            var r = await user.AutoLoginGetCurrentUserAsync(new Empty());
            // With HasUser false, none of the other reply fields are read.
            if (!r.HasUser)
            {
                return null;
            }

            // The number is cast to LoggedType. Only CloudConfiguration picks the CC result; any
            // other value, including an undefined one, falls to the password-login result.
            if ((LoggedType)r.LoggedType == LoggedType.CloudConfiguration)
            {
                // The CC result takes the token as Token and both password fields; Tel and Email
                // are not copied.
                return new LoginByCcUserResult { Uid = r.Uid, Account = r.Account, Token = r.UToken, PasswordMD5 = r.Password, RawPassword = r.RawPassword };
            }
            // The password-login result names its token UTtoken and takes Tel and Email, but no
            // password fields.
            return new LoginByPasswordResult { Uid = r.Uid, Account = r.Account, UTtoken = r.UToken, Tel = r.Tel, Email = r.Email };
        }
    }
}
