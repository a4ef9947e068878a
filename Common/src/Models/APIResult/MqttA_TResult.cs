/*
 * JSON model of four values mapped to the "cmd", "type", "appTag" and "time_s" keys. It can be
 * created empty and filled property by property, or with all four values through the second
 * constructor.
 */
using Newtonsoft.Json;

namespace Common.Models.APIResult
{
    //app到个人账号信息

    public class MqttA_TResult
    {
        public MqttA_TResult()
        {

        }
        public MqttA_TResult(int cmd, int type, string appTag, int time_s)
        {
            Cmd = cmd;
            Type = type;
            AppTag = appTag;
            Time_s = time_s;
        }
        [JsonProperty("cmd")]
        public int Cmd { get; set; }
        [JsonProperty("type")]
        public int Type { get; set; }
        [JsonProperty("appTag")]
        public string AppTag { get; set; }
        [JsonProperty("time_s")]
        public int Time_s { get; set; }
    }
}
