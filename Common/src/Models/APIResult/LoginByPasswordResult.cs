/*
 * Binds a password login response that holds a uid, phone, email, an external union id, an account
 * and a token, and exposes it through ILoggedUser as a Cert login. The interface's UToken reads
 * the "utoken" value.
 */
using System;
using Common.Abstractions;
using Newtonsoft.Json;

namespace Common.Models.APIResult
{
    public class LoginByPasswordResult : ILoggedUser
    {
        [JsonProperty("uid")]
        public long     Uid             { get; set; }

        [JsonProperty("tel")]
        public string   Tel             { get; set; }

        [JsonProperty("email")]
        public string   Email           { get; set; }

        [JsonProperty("wechat_unionid")]
        public string   Wechat_Unionid  { get; set; }

        [JsonProperty("account")]
        public string   Account         { get; set; }

        [JsonProperty("utoken")]
        public string   UTtoken         { get; set; }

        LoggedType      ILoggedUser.LoggedType      => LoggedType.Cert;
        long            ILoggedUser.Uid             => Uid;
        string          ILoggedUser.Account         => Account;
        string          ILoggedUser.UToken          => UTtoken;
        string          ILoggedUser.Tel             => Tel;
        string          ILoggedUser.Email           => Email;
        /// <summary>
        /// Both password members throw NotSupportedException on read, so code holding an
        /// ILoggedUser must not read them for a Cert login.
        /// </summary>
        string          ILoggedUser.Password        => throw new NotSupportedException();
        string          ILoggedUser.RawPassword     => throw new NotSupportedException();
    }
}
