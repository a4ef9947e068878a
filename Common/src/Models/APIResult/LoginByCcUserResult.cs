/*
 * Binds a login response holding a token, uid and account, and exposes it through ILoggedUser as a
 * CloudConfiguration login. PasswordMD5 and RawPassword are never read from or written to JSON, so
 * the caller assigns them after deserializing.
 */
using System;
using Common.Abstractions;
using Newtonsoft.Json;

namespace Common.Models.APIResult
{
    public class LoginByCcUserResult : ILoggedUser
    {
        [JsonProperty("token")]
        public string   Token       { get; set; }

        [JsonProperty("uid")]
        public long     Uid         { get; set; }

        [JsonProperty("account")]
        public string   Account     { get; set; }

        [JsonIgnore]
        public string   PasswordMD5 { get; set; }
        [JsonIgnore]
        public string   RawPassword { get; set; }


        LoggedType      ILoggedUser.LoggedType      => LoggedType.CloudConfiguration;
        long            ILoggedUser.Uid             => Uid;
        string          ILoggedUser.Account         => Account;
        string          ILoggedUser.UToken          => Token;
        /// <summary>
        /// Tel and Email are always empty for this login type, and Password reports the MD5 value.
        /// </summary>
        string          ILoggedUser.Tel             => String.Empty;
        string          ILoggedUser.Email           => String.Empty;
        string          ILoggedUser.Password        => PasswordMD5;
        string          ILoggedUser.RawPassword     => RawPassword;
    }
}
