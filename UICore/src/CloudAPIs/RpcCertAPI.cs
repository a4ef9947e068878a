/*
 * Wraps three gRPC user commands: password login, verification-code login, and sending that code.
 * Each method awaits the user command client from the shared RpcClientManager and maps the reply
 * onto a Common result model. A code login needs the code that SendVerificationCodeAsync asks the
 * service to deliver for the same email or phone number.
 */
using System.Threading.Tasks;
using Common.Models.APIResult;
using Common.Rpc.Grpc.User;
using UICore.Rpc;

namespace UICore.CloudAPIs
{
    public class RpcCertAPI
    {
        private readonly RpcClientManager rpcClientManager;

        public RpcCertAPI(RpcClientManager rpcClientManager)
        {
            this.rpcClientManager = rpcClientManager;
        }

        public async Task<LoginByPasswordResult> LoginByPasswordToMpAsync(string username, string password)
        {
            var r = await rpcClientManager.GetUserCommandClient()
                .LoginByPasswordToMpAsync(new LoginByPasswordToMpRequest
                {
                    Username = username,
                    Password = password
                });

            // The reply's WechatUnionid and Utoken land in Wechat_Unionid and UTtoken, and the
            // code-login method below maps the same set of fields.
            return new LoginByPasswordResult
            {
                Uid = r.Uid,
                Tel = r.Tel,
                Email = r.Email,
                Wechat_Unionid = r.WechatUnionid,
                Account = r.Account,
                UTtoken = r.Utoken
            };
        }

        public async Task<LoginByVercodeResult> LoginByVercodeToMpAsync(string username, string verificationCode)
        {
            var r = await rpcClientManager.GetUserCommandClient()
                .LoginByVercodeToMpAsync(new LoginByVercodeToMpRequest
                {
                    Username = username,
                    VerificationCode = verificationCode
                });

            return new LoginByVercodeResult
            {
                Uid = r.Uid,
                Tel = r.Tel,
                Email = r.Email,
                Wechat_Unionid = r.WechatUnionid,
                Account = r.Account,
                UTtoken = r.Utoken
            };
        }

        /// <summary>
        /// Returns the service's Result string as is; no State or error code is checked here, so
        /// reading its meaning is left to the caller.
        /// </summary>
        public async Task<string> SendVerificationCodeAsync(string emailOrPhoneNumber)
        {
            var r = await rpcClientManager.GetUserCommandClient()
                .SendVerificationCodeAsync(new SendVerificationCodeRequest { EmailOrPhoneNumber = emailOrPhoneNumber });
            return r.Result;
        }
    }
}
