/*
 * Logs a user in by phone number and password through the user command client of the shared
 * RpcClientManager. It copies the reply's account, password hash, raw password, uid and token into
 * a LoginByCcUserResult.
 */
using System.Threading.Tasks;
using Common.Models.APIResult;
using UICore.Rpc;
using Common.Rpc.Grpc.User;

namespace UICore.CloudAPIs
{
    public class RpcCCLoginAPI
    {
        private readonly RpcClientManager rpcClientManager;

        public RpcCCLoginAPI(RpcClientManager rpcClientManager)
        {
            this.rpcClientManager = rpcClientManager;
        }

        public async Task<LoginByCcUserResult> LoginByPassword(string phoneNum, string pwd)
        {
            // No cancellation token is passed, and an RpcException from the call propagates
            // through the await to the caller.
            var r = await rpcClientManager.GetUserCommandClient()
                .LoginByPasswordAsync(new LoginByPasswordRequest
                {
                    PhoneNum = phoneNum,
                    Pwd = pwd
                });
            return new LoginByCcUserResult
            {
                Account = r.Account,
                PasswordMD5 = r.PasswordMD5,
                RawPassword = r.RawPassword,
                Uid = r.Uid,
                Token = r.Token
            };
        }
    }
}
