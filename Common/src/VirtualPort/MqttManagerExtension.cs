/*
 * Builds JSON control messages for a device's virtual serial port and publishes them as
 * AT-function downlink messages through PublishWaitStatus. Each method builds an anonymous object,
 * serializes it with Newtonsoft.Json and encodes it as UTF-8 bytes. Messages with t "t" choose the
 * operation by d.mode: 1 switches mode, 2 renews, 3 exits. These messages also carry the manager's
 * AppTag. The serial settings message uses t "serial" with a positional array instead. devIdIndex
 * travels in the field named sn.
 */
using Common.Abstractions;
using Common.Models.APIResult;
using Common.Utils;
using Newtonsoft.Json;
using System;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;

namespace Common.VirtualPort
{
    public static class MqttManagerExtension
    {
        //04_IoT 接口\06.虚拟串口AT指令控制接口\06.MQTT_设置工作模式
        /// <summary>
        /// AT模式切换
        /// </summary>
        /// <param name="mqttManager"></param>
        /// <param name="devId"></param>
        /// <param name="devIdIndex"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static Task<bool> PublishA_TChangeMode(this IMqttManager mqttManager, string devId, int devIdIndex, TimeSpan timeout)
        {
            // Serializes as
            // {"t":"t","d":{"mode":1,"type":2,"tag":AppTag,"time":600,"sn":devIdIndex}}. The time
            // value is fixed here, while the renewal method takes it from the caller.
            var message = new
            {
                t = "t",
                d = new
                {
                    mode = 1,
                    type = 2,
                    tag = mqttManager.AppTag,
                    time = 600,
                    sn = devIdIndex
                }
            };

            var jsonText = JsonConvert.SerializeObject(message);
            var jsonBytes = Encoding.UTF8.GetBytes(jsonText);
            // The last two arguments, true and 3, are shared with the serial and exit methods; the
            // renewal method passes 1 instead.
            return mqttManager.PublishWaitStatus(jsonBytes, devId, MqttFunc.AT, MqttDirection.Down, timeout, true, 3);
        }
        //04_IoT 接口\06.虚拟串口AT指令控制接口\07.MQTT_串口参数设置
        /// <summary>
        /// AT串口参数设置
        /// </summary>
        /// <param name="mqttManager"></param>
        /// <param name="devId"></param>
        /// <param name="devIdIndex"></param>
        /// <param name="timeout"></param>
        /// <param name="baudRate"></param>
        /// <param name="parity"></param>
        /// <param name="wordLength"></param>
        /// <param name="stopBits"></param>
        /// <returns></returns>
        public static Task<bool> PublishA_SerialCommand(this IMqttManager mqttManager, string devId, int devIdIndex, TimeSpan timeout, int baudRate, Parity parity, int wordLength, StopBits stopBits)
        {
            // Here sn sits at the top level, not inside d, and d is a positional array. For
            // example, 9600, Parity.Even, 8 and StopBits.One produce
            // {"t":"serial","sn":devIdIndex,"d":[9600,"EVEN",8,1]}, so the order of the elements
            // matters.
            var message = new
            {
                t = "serial",
                sn = devIdIndex,
                d = new object[]
                {
                    baudRate,
                    ParityToString(parity),
                    wordLength,
                    StopBitsToInt(stopBits),
                }
            };

            var jsonText = JsonConvert.SerializeObject(message);
            var jsonBytes = Encoding.UTF8.GetBytes(jsonText);
            return mqttManager.PublishWaitStatus(jsonBytes, devId, MqttFunc.AT, MqttDirection.Down, timeout, true, 3);

            // Every named Parity member has its own string. The default arm catches only values
            // cast from undefined integers, and these are sent as "NONE".
            static string ParityToString(Parity e)
            {
                return e switch
                {
                    Parity.None => "NONE",
                    Parity.Odd => "ODD",
                    Parity.Even => "EVEN",
                    Parity.Mark => "MARK",
                    Parity.Space => "SPACE",
                    _ => "NONE"
                };
            }

            // Only One and Two are mapped. StopBits.None and OnePointFive both fall back to 1, so
            // neither can be requested through this message.
            static int StopBitsToInt(StopBits g)
            {
                return g switch
                {
                    StopBits.One => 1,
                    StopBits.Two => 2,
                    _ => 1
                };
            }
        }

        //04_IoT 接口\06.虚拟串口AT指令控制接口\33.MQTT_TRENEWAL模式续费
        /// <summary>
        /// 通用透传模式数据订阅端续费
        /// </summary>
        /// <param name="mqttManager"></param>
        /// <param name="devId"></param>
        /// <param name="devIdIndex"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static Task<bool> PublishA_TRenewal(this IMqttManager mqttManager, string devId, int devIdIndex, TimeSpan timeout, int time)
        {
            // Mode 2 carries a caller-supplied time and no type field. It is the only method here
            // that passes 1 as the last argument to PublishWaitStatus.
            var message = new
            {
                t = "t",
                d = new
                {
                    mode = 2,
                    sn = devIdIndex,
                    tag = mqttManager.AppTag,
                    time = time,
                }
            };

            var jsonText = JsonConvert.SerializeObject(message);
            var jsonBytes = Encoding.UTF8.GetBytes(jsonText);
            return mqttManager.PublishWaitStatus(jsonBytes, devId, MqttFunc.AT, MqttDirection.Down, timeout, true, 1);
        }
        //04_IoT 接口\06.虚拟串口AT指令控制接口\48.MQTT_T退出独占模式
        /// <summary>
        /// IOT实际上也是独占模式,此方法意在退出
        /// </summary>
        /// <param name="mqttManager"></param>
        /// <param name="devId"></param>
        /// <param name="devIdIndex"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static Task<bool> PublishA_TExitExclusiveMode(this IMqttManager mqttManager, string devId, int devIdIndex, TimeSpan timeout)
        {
            // Mode 3 sends only the tag and sn, with no time or type field.
            var message = new
            {
                t = "t",
                d = new
                {
                    mode = 3,
                    tag = mqttManager.AppTag,
                    sn = devIdIndex,
                }
            };

            var jsonText = JsonConvert.SerializeObject(message);
            var jsonBytes = Encoding.UTF8.GetBytes(jsonText);
            return mqttManager.PublishWaitStatus(jsonBytes, devId, MqttFunc.AT, MqttDirection.Down, timeout, true, 3);
        }
    }
}
