/*
 * JSON model of a login response read from snake-case keys. It also serves as an ILoggedUser
 * through explicit interface members that forward to its properties and report the Cert login
 * type.
 */
using Common.Abstractions;
using Newtonsoft.Json;
using System;

namespace Common.Models.APIResult
{
    public class LoginByVercodeResult : ILoggedUser
    {
        [JsonProperty("uid")]
        public long Uid { get; set; }
        [JsonProperty("tel")]
        public string Tel { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("wechat_unionid")]
        public string Wechat_Unionid { get; set; }
        [JsonProperty("account")]
        public string Account { get; set; }
        /// <summary>
        /// The "utoken" key maps to UTtoken, which the interface exposes as UToken.
        /// </summary>
        [JsonProperty("utoken")]
        public string UTtoken { get; set; }

        LoggedType ILoggedUser.LoggedType => LoggedType.Cert;

        long ILoggedUser.Uid => Uid;

        string ILoggedUser.Account => Account;

        string ILoggedUser.UToken => UTtoken;

        string ILoggedUser.Tel => Tel;

        string ILoggedUser.Email => Email;

        /// <summary>
        /// Reading Password or RawPassword through ILoggedUser throws NotSupportedException,
        /// because this model has no password field.
        /// </summary>
        string ILoggedUser.Password => throw new NotSupportedException();

        string ILoggedUser.RawPassword => throw new NotSupportedException();

        
    }
}
