/*
 * Serves the login, logout and remembered-login rpcs over gRPC. Every rpc except
 * AutoLoginGetCurrentUser runs through Call, which logs a failure and rethrows it as an
 * RpcException, so these rpcs fail as gRPC errors instead of returning a State in a CommandResult.
 * Logins go to LoginHelper2 and remembered credentials to AutoLoginManager. The signed-in user
 * that the device commands depend on is read from and cleared in IUserManager.
 */
using Common.Abstractions;
using Common.Rpc.Grpc.User;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using ServiceCore.Authorization;
using ServiceCore.Utils;
using ServiceCore.VsPortIO;
using System;
using System.Threading.Tasks;

namespace ServiceCore.Rpc
{
    /// <summary>
    /// The client's logins, logout and remembered login. A refused call ends with the
    /// service's error text as the status detail and the error's State (as a device command
    /// gives it) in the "state" trailer.
    /// </summary>
    internal class UserCommandService : UserCommand.UserCommandBase
    {
        private readonly ISimpleLogger logger;
        private readonly LoginHelper2 loginHelper;
        private readonly IUserManager userManager;
        private readonly IDeviceManager deviceManager;
        private readonly VsPortCloudManager vsPortCloudManager;
        private readonly AutoLoginManager autoLoginManager;

        public UserCommandService(ISimpleLogger logger, LoginHelper2 loginHelper, IUserManager userManager, IDeviceManager deviceManager, VsPortCloudManager vsPortCloudManager, AutoLoginManager autoLoginManager)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.loginHelper = loginHelper ?? throw new ArgumentNullException(nameof(loginHelper));
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            this.deviceManager = deviceManager ?? throw new ArgumentNullException(nameof(deviceManager));
            this.vsPortCloudManager = vsPortCloudManager ?? throw new ArgumentNullException(nameof(vsPortCloudManager));
            this.autoLoginManager = autoLoginManager ?? throw new ArgumentNullException(nameof(autoLoginManager));
        }

        public override Task<LoginByPasswordToMpResult> LoginByPasswordToMp(LoginByPasswordToMpRequest request, ServerCallContext context) => Call(async () =>
        {
            var u = await loginHelper.LoginByPasswordToMpAsync(request.Username, request.Password);
            // Account and token are defaulted to empty strings, because protobuf string fields
            // refuse null.
            return new LoginByPasswordToMpResult { Uid = u.Uid, Tel = u.Tel, Email = u.Email, WechatUnionid = u.Wechat_Unionid, Account = u.Account ?? string.Empty, Utoken = u.UTtoken ?? string.Empty };
        });

        public override Task<LoginByVercodeToMpResult> LoginByVercodeToMp(LoginByVercodeToMpRequest request, ServerCallContext context) => Call(async () =>
        {
            var u = await loginHelper.LoginByVercodeToMp(request.Username, request.VerificationCode);
            return new LoginByVercodeToMpResult { Uid = u.Uid, Tel = u.Tel, Email = u.Email, WechatUnionid = u.Wechat_Unionid, Account = u.Account ?? string.Empty, Utoken = u.UTtoken ?? string.Empty };
        });

        /// <summary>
        /// A null reply text is sent as an empty Result.
        /// </summary>
        public override Task<SendVerificationCodeResult> SendVerificationCode(SendVerificationCodeRequest request, ServerCallContext context) => Call(async () =>
            new SendVerificationCodeResult { Result = await loginHelper.SendVerificationCodeAsync(request.EmailOrPhoneNumber) ?? string.Empty });

        public override Task<LoginByPasswordReply> LoginByPassword(LoginByPasswordRequest request, ServerCallContext context) => Call(async () =>
        {
            var u = await loginHelper.LoginByPassword(request.PhoneNum, request.Pwd);
            // Each string field of the phone-and-password login reply is defaulted to empty when
            // it is null.
            return new LoginByPasswordReply { Uid = u.Uid, Account = u.Account ?? string.Empty, PasswordMD5 = u.PasswordMD5 ?? string.Empty, RawPassword = u.RawPassword ?? string.Empty, Token = u.Token ?? string.Empty };
        });

        /// <summary>
        /// Stops the user's cloud ports and the MQTT connection, then forgets the user.
        /// </summary>
        public override Task<Empty> Logout(Empty request, ServerCallContext context) => Call(() =>
        {
            // If any step throws, the later steps are skipped and the client receives the
            // RpcException from Call.
            vsPortCloudManager.Clear();
            deviceManager.Clear();
            userManager.Logout();
            return Task.FromResult(new Empty());
        });

        public override Task<AutoLoginLoadUsersResult> AutoLoginLoadUsers(Empty request, ServerCallContext context) => Call(async () =>
        {
            // At most one remembered user exists: the result's map stays empty when that user has
            // no Username, and otherwise holds one entry keyed by the username.
            var user = await autoLoginManager.LoadUsers();
            var result = new AutoLoginLoadUsersResult();
            if (user.Username != null)
            {
                result.Users.Add(user.Username, new AutoLoginLoadUser { Auto = user.IsAutoLogin, Remember = user.Remember, LoginType = user.LoginType, Account = user.Username, Pwd = user.Password ?? string.Empty });
            }
            return result;
        });

        public override Task<Empty> AutoLoginSaveUser(AutoLoginSaveUserRequest request, ServerCallContext context) => Call(async () =>
        {
            // The request's Account is stored as the Username, which AutoLoginLoadUsers later uses
            // as the map key.
            await autoLoginManager.SaveUser(new AutoLoginManager.AutoLoginUser { IsAutoLogin = request.User.Auto, Remember = request.User.Remember, LoginType = request.User.LoginType, Username = request.User.Account, Password = request.User.Pwd });
            return new Empty();
        });

        public override Task<Empty> AutoLoginRemoveUser(AutoLoginRemoveUserRequest request, ServerCallContext context) => Call(async () =>
        {
            await autoLoginManager.RemoveUser();
            return new Empty();
        });

        public override Task<CurrentUserResult> AutoLoginGetCurrentUser(Empty request, ServerCallContext context)
        {
            // Reads only in-memory state and is not wrapped in Call; with nobody signed in it
            // returns a result whose HasUser is false and whose other fields keep their defaults.
            var u = userManager.CurrentUser;
            // Only a cloud-configuration login keeps its password.
            var withPassword = u?.LoggedType == LoggedType.CloudConfiguration;
            // A user of any other LoggedType gets an empty Password and RawPassword, even when the
            // user object holds them.
            return Task.FromResult(u == null ? new CurrentUserResult() : new CurrentUserResult
            {
                HasUser = true,
                LoggedType = (int)u.LoggedType,
                Uid = u.Uid,
                Account = u.Account ?? string.Empty,
                UToken = u.UToken ?? string.Empty,
                Tel = u.Tel ?? string.Empty,
                Email = u.Email ?? string.Empty,
                Password = (withPassword ? u.Password : null) ?? string.Empty,
                RawPassword = (withPassword ? u.RawPassword : null) ?? string.Empty
            });
        }

        private async Task<T> Call<T>(Func<Task<T>> call)
        {
            try
            {
                return await call();
            }
            catch (Exception ex)
            {
                logger.Warning(ex.Message, nameof(UserCommandService), ex);
                // StatusCode.Unknown carries the message as its detail, and the "state" trailer
                // holds the same code RpcResult gives device commands as text; a
                // KeyNotFoundException, for example, sends RPC_COMMAND_FAILS_DEVICE_NOTFOUND. An
                // RpcException thrown by the call is wrapped like any other error.
                throw new RpcException(new Status(StatusCode.Unknown, ex.Message), new Metadata { { "state", RpcResult.StateOf(ex).ToString() } });
            }
        }
    }
}
