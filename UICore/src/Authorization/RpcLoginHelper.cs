/*
 * Picks one of three remote login calls from a LoginType and returns the resulting logged user.
 * Email-or-phone password logins and phone verification-code logins go through RpcCertAPI, and
 * user-name password logins go through RpcCCLoginAPI, so key is a password or a code depending on
 * the type. Each path writes a debug line to the "login" log group before calling out.
 */
using System;
using UICore.CloudAPIs;
using System.Threading.Tasks;
using Common.Abstractions;
using Common.Authorization;

namespace UICore.Authorization
{
    public class RpcLoginHelper
    {
        private const string LOG_GROUP = "login";
        private readonly RpcCertAPI certAPI;
        private readonly RpcCCLoginAPI cCLoginAPI;
        private readonly ISimpleLogger simpleLogger;

        public RpcLoginHelper(
            RpcCertAPI certAPI,
            RpcCCLoginAPI cCLoginAPI,
            ISimpleLogger simpleLogger)
        {
            // All three dependencies are required, and a null argument fails construction at once.
            this.certAPI = certAPI ?? throw new ArgumentNullException(nameof(certAPI));
            this.cCLoginAPI = cCLoginAPI ?? throw new ArgumentNullException(nameof(cCLoginAPI));
            this.simpleLogger = simpleLogger ?? throw new ArgumentNullException(nameof(simpleLogger));
        }

        /// <summary>
        /// LoginAsync is not itself async, so an unknown LoginType throws NotSupportedException at
        /// the call rather than as a faulted task; known types return the private helper's task
        /// directly.
        /// </summary>
        public Task<ILoggedUser> LoginAsync(LoginType loginType, string account, string key)
        {
            switch (loginType)
            {
                case LoginType.EmailOrPhone:
                    return EmailOrPhoneLogin2(account, key);
                case LoginType.Phone:
                    return PhoneLogin2(account, key);
                case LoginType.UserName:
                    return UserNameLogin(account, key);
                default:
                    throw new NotSupportedException(string.Format("No login type with the value of {0}!", loginType));
            }
        }

        private async Task<ILoggedUser> EmailOrPhoneLogin2(string account, string key)
        {
            simpleLogger.Debug("Login startEmailOrPhoneLogin2", LOG_GROUP);
            return await this.certAPI.LoginByPasswordToMpAsync(account, key);
        }

        private async Task<ILoggedUser> PhoneLogin2(string account, string key)
        {
            simpleLogger.Debug("Login startPhoneLogin2", LOG_GROUP);
            return await this.certAPI.LoginByVercodeToMpAsync(account, key);
        }

        private async Task<ILoggedUser> UserNameLogin(string account, string key)
        {
            simpleLogger.Debug("Login startUserNameLogin", LOG_GROUP);
            return await this.cCLoginAPI.LoginByPassword(account, key);
        }
    }
}
