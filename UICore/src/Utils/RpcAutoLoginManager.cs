/*
 * Loads, saves and removes the remembered auto-login user through the user command client of
 * RpcClientManager. LoadUsers reads only the first stored user and returns its fields as a tuple,
 * or fixed defaults when there is none. SaveUser sends one user built from its arguments, and
 * RemoveUser sends an empty request.
 */
using Common.Abstractions;
using Common.Authorization;
using Common.Exceptions;
using Common.Rpc.Grpc.Command;
using Common.Rpc.Grpc.User;
using System;
using System.Linq;
using System.Threading.Tasks;
using UICore.Abstractions;
using UICore.Rpc;

namespace UICore.Utils
{
    public class RpcAutoLoginManager
    {
        private readonly RpcClientManager rpcClientManager;
        private readonly ISimpleLogger logger;


        public RpcAutoLoginManager(RpcClientManager rpcClientManager, ISimpleLogger logger)
        {
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        internal Task<(bool autoLogin, bool remember, Common.Authorization.LoginType loginType, string account, string pwd)> LoadUsers()
        {
            return Task.Run(async () =>
            {
                var result = await rpcClientManager.GetUserCommandClient().AutoLoginLoadUsersAsync();
                // Users may be null or empty. Either case, like a first user whose Value is null,
                // leads to the default tuple below.
                var user = result.Users?.FirstOrDefault();

                if(user?.Value != null)
                {
                    return (user.Value.Value.Auto, user.Value.Value.Remember,
                        user.Value.Value.LoginType, user.Value.Value.Account, user.Value.Value.Pwd);
                }

                // Defaults are no auto-login, not remembered, the Operator login type, and a null
                // account and password.
                return (false, false, Common.Authorization.LoginType.Operator, null, null);
            });
        }

        /// <summary>
        /// The arguments come in a different order from the tuple LoadUsers returns: login type,
        /// account and password first, then the two flags. A caller passing a loaded tuple back
        /// must reorder it.
        /// </summary>
        internal async Task SaveUser(Common.Authorization.LoginType loginType, string account, string pwd, bool autoLogin, bool remember)
        {
            await rpcClientManager.GetUserCommandClient().AutoLoginSaveUserAsync(new AutoLoginSaveUserRequest
            {
                User = new AutoLoginLoadUser
                {
                    Auto = autoLogin,
                    Remember = remember,
                    LoginType = loginType,
                    Account = account,
                    Pwd = pwd
                }
            });
        }

        internal async Task RemoveUser()
        {
            await rpcClientManager.GetUserCommandClient().AutoLoginRemoveUserAsync(new AutoLoginRemoveUserRequest());
        }
    }
}
