/*
 * Login switches read from JSON under snake_case keys. When a key is absent, the initializers
 * leave certificate login on and CC login off, while an explicit JSON null sets null.
 */
using Newtonsoft.Json;

namespace UICore.Configurations
{
    public class LoginConfig
    {
        [JsonProperty("cert_login")] public bool? CertLoginEnable { get; set; } = true;
        [JsonProperty("cc_login")] public bool? CCLoginEnable { get; set; } = false;
        [JsonProperty("cert_login_name")] public string CertLoginName { get; set; }
        [JsonProperty("cc_login_name")] public string CCLoginName { get; set; }
    }
}
