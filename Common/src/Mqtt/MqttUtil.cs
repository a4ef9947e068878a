/*
 * Helpers for the MQTT naming scheme: six-character app tags (random, or derived from the app and
 * host name), device and app topic strings, topic matching that ignores the last segment, and JSON
 * wrapping of AT commands.
 */
using Common.Models;
using Common.Models.APIResult;
using MQTTnet;
using MQTTnet.Protocol;
using System;
using System.Linq;
using System.Net;
using System.Text;
using Common.Utils;
using Common.Extensions;
using MQTTnet.Client;
using Newtonsoft.Json;

namespace Common.Mqtt
{
	public static class MqttUtil
    {
        /// <summary>
        /// Public and mutable, so a change here affects every caller that reads it.
        /// </summary>
        public static MqttQualityOfServiceLevel DEFAULT_QOS = MQTTnet.Protocol.MqttQualityOfServiceLevel.AtMostOnce;

        /// <summary>
        /// Picks six characters from a 61-character alphabet with no '0', using a Random seeded
        /// from the current clock ticks.
        /// </summary>
        public static string CreateAppTagRandom()
        {
            string folder = "123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var chars = new char[6];
            var rd = new Random((int)DateTime.Now.Ticks);
            for (var i = 0; i < chars.Length; i++)
            {
                chars[i] = folder[rd.Next(folder.Length)];
            }
            return new string(chars);
        }

        /// <summary>
        /// Gives the same tag for the same app name, host and GUID. The encrypted bytes are split
        /// into six groups, and each group's byte sum modulo the alphabet length picks one
        /// character. The first character comes from an alphabet without '0', the rest from one
        /// with '0'.
        /// </summary>
        public static string CreateAppTagUUID(string appName, Guid uuid)
        {
            string folder = "123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            string folder1 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var chars = new char[6];
            var mqttAppName = appName + Dns.GetHostName();
            var encyByte = SecurityExtension.AESEncrypt(Encoding.UTF8.GetBytes(mqttAppName), uuid.ToByteArray()).AsSpan();
            int[] ayIndex = new int[6];
            // Group sizes alternate floor and ceiling of length/6, and the last group takes what
            // remains. For example, a 16-byte output splits as 2,3,2,3,2,4.
            for (int i = 0; i < 5; i++)
            {
                if (i % 2 == 0)
                    ayIndex[i] = (int)Math.Floor(encyByte.Length / 6d);
                else
                    ayIndex[i] = (int)Math.Ceiling(encyByte.Length / 6d);
            }
            ayIndex[5] = encyByte.Length - ayIndex.Sum();

            var startIndex = 0;
            int indexValue;

            var encSpan = encyByte.Slice(0, ayIndex[0]);
            indexValue = 0;
            foreach (var c in encSpan)
            {
                indexValue += c;
            }
            chars[0] = folder[indexValue % folder.Length];

            startIndex += ayIndex[0];
            for (var i = 1; i < ayIndex.Length; i++)
            {
                encSpan = encyByte.Slice(startIndex, ayIndex[i]);

                indexValue = 0;
                foreach (var c in encSpan)
                {
                    indexValue += c;
                }
                chars[i] = folder1[indexValue % folder1.Length];
                startIndex += ayIndex[i];
            }

            return new string(chars);
        }

        /// <summary>
        /// Builds "/{function letter}/{devId}/{appTag}/{u|d}". For example, Heart, "dev1",
        /// "Ab12Cd", Up gives "/h/dev1/Ab12Cd/u". An unknown function or direction throws.
        /// </summary>
        public static string CreateTopic(string devId, MqttFunc mqttFunc, MqttDirection mqttDirection, string appTag)
        {
            var sb = new StringBuilder();
            sb.Append('/');
            switch (mqttFunc)
            {
                case MqttFunc.Transmission:
                    sb.Append('t');
                    break;
                case MqttFunc.Heart:
                    sb.Append('h');
                    break;
                case MqttFunc.Edge:
                    sb.Append('e');
                    break;
                case MqttFunc.MAC:
                    sb.Append('m');
                    break;
                case MqttFunc.AT:
                    sb.Append('a');
                    break;
                case MqttFunc.Position:
                    sb.Append('p');
                    break;
                case MqttFunc.Device:
                    sb.Append('d');
                    break;
                default:
                    throw new NotSupportedException(mqttFunc.ToString());
            }
            sb.Append('/');
            sb.Append(devId);

            sb.Append('/');
            sb.Append(appTag);

            sb.Append('/');
            switch (mqttDirection)
            {
                case MqttDirection.Up:
                    sb.Append("u");
                    break;
                case MqttDirection.Down:
                    sb.Append("d");
                    break;
                default:
                    throw new NotSupportedException(mqttDirection.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds "/app/{status|data}/{username}[/{wildcard}]/{u|d}". The wildcard segment is left
        /// out when it is null or empty. For example, Data, "bob", Down gives "/app/data/bob/d".
        /// </summary>
        public static string CreateAppTopic(string username, MqttAppFunc mqttFunc, MqttDirection mqttDirection, string wildcard = null)
        {
            var sb = new StringBuilder("/app");
            sb.Append('/');
            switch (mqttFunc)
            {
                case MqttAppFunc.Status:
                    sb.Append("status");
                    break;
                case MqttAppFunc.Data:
                    sb.Append("data");
                    break;
                default:
                    throw new NotSupportedException(mqttFunc.ToString());
            }
            sb.Append('/');
            sb.Append(username);

            if (!string.IsNullOrEmpty(wildcard))
            {
                sb.Append('/');
                sb.Append(wildcard);
            }

            sb.Append('/');
            switch (mqttDirection)
            {
                case MqttDirection.Up:
                    sb.Append('u');
                    break;
                case MqttDirection.Down:
                    sb.Append('d');
                    break;
                default:
                    throw new NotSupportedException(mqttDirection.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns a handler that passes the payload to the action only for messages whose topic
        /// matches, by MatchTopic, the given topic.
        /// </summary>
        public static EventHandler<MqttApplicationMessageReceivedEventArgs> CreateMqttOnRecvHandler(Action<byte[]> action, string topic)
        {
            return new EventHandler<MqttApplicationMessageReceivedEventArgs>((s, e) =>
            {
                if (!MatchTopic(e.ApplicationMessage.Topic, topic))
                    return;
                action(e.ApplicationMessage.Payload);
        });
        }

        /// <summary>
        /// Topic匹配，不比较最后一段
        /// </summary>
        /// <param name="topic1"></param>
        /// <param name="topic2"></param>
        /// <returns></returns>
        public static bool MatchTopic(string topic1, string topic2)
        {
            var topic1Span = topic1.AsSpan();
            var topic2Span = topic2.AsSpan();
            if (topic1Span.Length != topic2Span.Length)
                return false;
            var ch = topic1Span[1];
            if (!ch.Equals(topic2Span[1]))
                return false;
            for (int i = 0; i < topic1Span.LastIndexOf('/'); i++)
            {
                ch = topic1Span[i];
                if (!ch.Equals(topic2Span[i]))
                    return false;
            }
            return true;
        }

		/// <summary>
		/// Serializes the commands as {"at":[...]} and then passes the JSON through
		/// TextUtil.ReplaceEscapes.
		/// </summary>
		public static string CreateJsonATCmd(params string[] cmds)
		{
			var result = JsonConvert.SerializeObject(new { at = cmds });
			result = TextUtil.ReplaceEscapes(result);
			return result;
		}
	}
}
