/*
 * Wraps the account service's login flows on top of BaseAPI: sending a verification code, logging
 * in by password or by code, and refreshing a token. Before each request, GetApiLang reads the
 * language from the "config" JSON file, and the request sends it as an integer. Where the endpoint
 * takes one, the request also carries the fixed platform id. The base address comes from
 * GetRootPath, with GetCustomRootPath supplying the CertAPI URL entry, and each response is judged
 * by its status field.
 */
using Common.Abstractions;
using Common.Configurations;
using Common.Exceptions;
using Common.Models.APIResult;
using Common.Models.Request;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
// ReSharper disable StringLiteralTypo

namespace Common.CloudAPIs
{
    public class CertAPI : BaseAPI
    {
        private const string ROOT_PATH = "https://account-api.example";

        private const string PLATFORM_ID = "YOUR_PLATFORM_ID";

        private const ApiLang DEFAULT_LANG = ApiLang.EN_US;

        private readonly MD5 md5;

        /// <summary>
        /// Set from PLATFORM_ID in the constructor and sent as platformId by the send-code request
        /// and both login requests, but not by refresh.
        /// </summary>
        private readonly string platform_id;

        public CertAPI(
            ISimpleLogger logHelper, 
            ConfigHelper configHelper) : base(logHelper, configHelper)
        {
            logHelper.AddSensitive(ROOT_PATH);
            md5 = MD5.Create();
            platform_id = PLATFORM_ID;
        }

        private string MD5Encrypt(string strText)
        {
            // Unlike CCLoginAPI's hash, these hex digits are lowercase, so byte 0xAB becomes "ab"
            // and the server receives a 32-character lowercase MD5 of the UTF-8 password.
            return string.Join("", md5.ComputeHash(Encoding.UTF8.GetBytes(strText)).Select(i => i.ToString("x2")));
        }

        private async Task<ApiLang> GetApiLang()
        {
            // The config is requested on each call rather than stored on the instance.
            var config = await configHelper.GetJsonFileConfigAsync<InternalConfig>("config");

            if (string.IsNullOrEmpty(config.Lang))
            {
                return DEFAULT_LANG;
            }
            else if (config.Lang.Equals("zh-CN"))
            {
                return ApiLang.CH_ZN;
            }
            else if (config.Lang.Equals("en"))
            {
                return ApiLang.EN_US;
            }
            else
            {
                return DEFAULT_LANG;
            }
        }
        protected override string GetCustomRootPath(UrlsConfig config)
        {
            return config.CertAPI;
        }
        /// <summary>
        /// 发送验证码
        /// </summary>
        public async Task<string> SendVerificationCodeAsync(string emailOrPhoneNumber)
        {
            var lang = await GetApiLang();
            var result = await PostJson(await GetRootPath(ROOT_PATH) + "/api/Login/sendVerificationCode", (request) =>
            {
                request.AddHeader("Accept-Encoding", "gzip, deflate");
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                // Besides the language and the target address, the body carries the Platform.Mp
                // value as an integer.
                request.AddJsonBody(new
                {
                    lang = (int)lang,
                    emailOrPhoneNumber = emailOrPhoneNumber,
                    platform = (int)Platform.Mp,
                    platformId = platform_id
                });

            }, 3).ConfigureAwait(false);

            if (result["status"].Value<int>() == 0)
            {
                // On success the server's info text is returned rather than the data field; a
                // non-zero status throws with that same text.
                return result["info"].Value<string>();
            }
            else
            {
                throw new FenrinixApiException(result["info"].Value<string>() ?? "");
            }
        }

        /// <summary>
        /// 密码登录
        /// </summary>
        public async Task<LoginByPasswordResult> LoginByPasswordToMpAsync(string username, string password)
        {
            // The plain password is used only here; just its hash goes into the request body.
            var pwdMD5 = MD5Encrypt(password);
            var lang = await GetApiLang();
            var result = await PostJson(await GetRootPath(ROOT_PATH) + "/api/Login/loginByPasswordToMp", (request) =>
            {
                request.AddHeader("Accept-Encoding", "gzip, deflate");
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddJsonBody(new
                {
                    lang = (int)lang,
                    username = username,
                    password = pwdMD5,
                    platformId = platform_id
                });

            }, 3).ConfigureAwait(false);

            if (result["status"].Value<int>() == 0)
            {
                // The data object is mapped onto LoginByPasswordResult; unlike CCLoginAPI, the
                // password is not copied onto the result.
                return result["data"].ToObject<LoginByPasswordResult>();
            }
            else
            {
                throw new FenrinixApiException(result["info"].Value<string>()!);
            }
        }

        /// <summary>
        /// 验证码登录
        /// </summary>
        public async Task<LoginByVercodeResult> LoginByVercodeToMpAsync(string username, string verificationCode)
        {
            var lang = await GetApiLang();
            var result = await PostJson(await GetRootPath(ROOT_PATH) + "/api/Login/loginByVercodeToMp", (request) =>
            {
                request.AddHeader("Accept-Encoding", "gzip, deflate");
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddJsonBody(new
                {
                    lang = (int)lang,
                    username = username,
                    verificationCode = verificationCode,
                    platformId = platform_id
                });

            }, 3).ConfigureAwait(false);

            if (result["status"].Value<int>() == 0)
            {
                // The verification code is sent as given, with no hashing, and the data object is
                // mapped onto LoginByVercodeResult.
                return result["data"].ToObject<LoginByVercodeResult>();
            }
            else
            {
                throw new FenrinixApiException(result["info"].Value<string>() ?? "");
            }
        }

        /// <summary>
        /// 刷新Token
        /// </summary>
        public async Task<bool> RefreshAsync(string token, bool throwException = false)
        {
            var lang = await GetApiLang();
            var result = await PostJson(await GetRootPath(ROOT_PATH) + "/api/Token/refresh", (request) =>
            {
                request.AddHeader("Accept-Encoding", "gzip, deflate");
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("u-source", "in-lanrabex");
                request.AddJsonBody(new
                {
                    lang = (int)lang,
                    token=token
                });
            }, 3).ConfigureAwait(false);

            // This endpoint treats only status 200 as success, unlike the other calls here, which
            // expect 0.
            if (result["status"].Value<int>() == 200)
            {
                return true;
            }
            else if (throwException)
            {
                throw new FenrinixApiException(result["info"].Value<string>() ?? "");
            }
            else
            {
                // With throwException off, any failure status is reported as false instead of an
                // exception.
                return false;
            }
        }
    }
}
