/*
 * Wraps two cloud user endpoints on top of BaseAPI: a phone-and-password login and a token
 * refresh. Each call gets its base address from GetRootPath, with GetCustomRootPath giving BaseAPI
 * the CloudAPI entry of the URL config. It then sends the request through PostJson or GetJson and
 * branches on the status field of the returned JSON.
 */
using Common.Abstractions;
using Common.Configurations;
using Common.Exceptions;
using Common.Models.APIResult;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Common.CloudAPIs
{
    public class CCLoginAPI : BaseAPI
    {
        private const string ROOT_PATH = "https://cloud-api.example";
        /// <summary>
        /// Created once in the constructor and reused by every MD5Encrypt call.
        /// </summary>
        private readonly MD5 md5;

        public CCLoginAPI(
            ISimpleLogger logHelper,
            ConfigHelper configHelper) : base(logHelper, configHelper)
        {
            logHelper.AddSensitive(ROOT_PATH);
            md5 = MD5.Create();
        }

        private string MD5Encrypt(string strText)
        {
            // Hashes the UTF-8 bytes and writes each byte as two uppercase hex digits, so byte
            // 0xAB becomes "AB" and the result is always 32 characters.
            return string.Join("", md5.ComputeHash(Encoding.UTF8.GetBytes(strText)).Select(i => i.ToString("X2")));
        }
        protected override string GetCustomRootPath(UrlsConfig config)
        {
            return config.CloudAPI;
        }

        public async Task<LoginByCcUserResult> LoginByPassword(string phoneNum, string pwd)
        {
            var pwdHash = MD5Encrypt(pwd);
            var result = await PostJson(await GetRootPath(ROOT_PATH) + "/fenrinixCloud/user/login", (request) =>
            {
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddJsonBody(new
                {
                    mobile = phoneNum,
                    password = pwdHash
                });

            }, 3).ConfigureAwait(false);

            // Status 0 means success; any other value throws with the server's info text, or with
            // an empty message when info is null.
            if (result["status"].Value<int>() == 0)
            {
                var loginResult = result["data"].ToObject<LoginByCcUserResult>();
                // The result keeps both the hash that was sent to the server and the plain
                // password, for the caller.
                loginResult.PasswordMD5 = pwdHash;
                loginResult.RawPassword = pwd;
                return loginResult;
            }
            else
            {
                throw new FenrinixApiException(result["info"].Value<string>() ?? "");
            }
        }

        public async Task<string> RefreshToken(long uid, string uToken, bool throwException = false)
        {
            // The uid's decimal text is Base64-encoded for the traceId header; for uid 123 the
            // bytes of "123" give "MTIz".
            byte[] bytes = Encoding.Default.GetBytes(uid.ToString());
            string Bsse64uid = Convert.ToBase64String(bytes);
            var result = await GetJson(await GetRootPath(ROOT_PATH) + "/fenrinixCloud/user/refreshToken?token=" + uToken, (request) =>
            {
                request.AddHeader("u-source", "in-lanrabex");
                request.AddHeader("traceId", Bsse64uid);
            }, 3).ConfigureAwait(false);
            if (result["status"].Value<int>() == 0)
            {
                var refreshToken = result["data"].ToString();
                // An empty token throws only when throwException is set; otherwise the empty
                // string is returned as is.
                if (string.IsNullOrEmpty(refreshToken) && throwException)
                {
                    throw new System.ArgumentNullException($"refreshToken return null token!");
                }
                else
                {
                    return refreshToken;
                }
            }
            else if (throwException)
            {
                throw new FenrinixApiException(result["info"].Value<string>() ?? "");
            }
            else
            {
                // Without throwException, a non-zero status comes back as null, so callers must
                // check for it.
                return null;
            }
        }
    }
}
