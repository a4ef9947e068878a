/*
 * Holds process-wide settings: a log output template, run-mode names, RPC result codes and process
 * exit codes, plus helpers that read typed values from environment variables. The two ENV_ fields
 * are read once, when the class is first used, so changing those variables later in the process
 * does not change them.
 */
using System;

namespace Common
{
    public static class GlobalConstant
    {
        /// <summary>
        /// Serilog output template; Properties:j writes the event's properties as JSON, and
        /// ThreadId and ThreadName fill in only when log events carry those properties.
        /// </summary>
        public const string SERILOG_TEMPLATE = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{Properties:j}] [{ThreadId},{ThreadName}] {Message:lj}{NewLine}{Exception}";

        /// <summary>
        /// Converts the raw string with the TypeDescriptor converter for T, so "42" becomes 42 when
        /// T is int. An unset or empty variable gives defaultValue. A value the converter cannot
        /// parse throws instead of falling back to the default.
        /// </summary>
        public static T GetEnvironmentVariable<T>(string key, T defaultValue = default)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            var value = Environment.GetEnvironmentVariable(key);

            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            return (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(value);
        }

        public static string GetEnvironmentVariable(string key, string format, string defaultValue = null)
        {
            var value = GetEnvironmentVariable<string>(key, null);

            return string.IsNullOrEmpty(value) ? null : string.Format(format, value);
        }

        public static readonly string ENV_SERILOGWRAPPER_PREFIX = GetEnvironmentVariable<string>("LANRABEX_SERILOGWRAPPER_PREFIX");

        // 手动指定内置MQTT主机地址
        public static readonly string ENV_LANRABEX_MQTT_URL = GetEnvironmentVariable<string>("LANRABEX_MQTT_URL");

        public const string LOAD_DEV = "load_Dev";

    // 运行模式： 局域网模式
    public const string LAN_APP_MODE = "LAN_APP_MODE";

        // 运行模式： 局域+云混合模式
        public const string CLOUD_APP_MODE = "CLOUD_APP_MODE";

        // 运行模式： 测试模式
        public const string TEST_APP_MODE = "TEST_APP_MODE";

        // 产品URL
        public const string PRODUCT_URL = "https://www.vendor.example/Download/924.html";

        // submitCommands: 正确结果
        public const int RPC_COMMAND_OK = 0;
        // submitCommands: 不支持
        public const int RPC_COMMAND_NOT_SUPPORTED = 20001;
        // submitCommands: 原始报文指令执行失败 (格式问题/设备通讯失败/指令超时/0X04)
        public const int RPC_COMMAND_FAILS = 20002;
        // 原始报文指令执行失败 (端口端口已占用/创建设备失败)
        public const int RPC_COMMAND_FAILS_PORT_EXIST = 21001;
        // 原始报文指令执行失败 (设备通讯失败)
        public const int RPC_COMMAND_FAILS_DEVICE_COMM = 21002;
        // 原始报文指令执行失败 (指令超时)
        public const int RPC_COMMAND_FAILS_DEVICE_TIMEOUT = 21003;
        // 原始报文指令执行失败 (设备不存在)
        public const int RPC_COMMAND_FAILS_DEVICE_NOTFOUND = 21004;
        // 原始报文指令执行失败 (转换需要恢复的端口失败，可能是端口已经被占用，或者端口类型不支持的)
        public const int RPC_COMMAND_FAILS_RESTORE_PORT_EXIST = 22001;
        // 虚通道/设备不支持的操作
        public const int RPC_ERRORCODE_NOT_SUPPORTED = 30001;





        // 退出码[APP_ALREADY_RUNNING]: 应用程序已在运行
        public const int EXITCODE_APP_ALREADY_RUNNING = 10001;
        // 退出码[APP_ARGS_INVALID]: 启动参数解析失败
        public const int EXITCODE_APP_ARGS_INVALID = 10002;
        // 退出码[APP_INIT_ERROR]: 应用程序初始化失败
        public const int EXITCODE_APP_INIT_ERROR = 10003;
        // 退出码[APP_START_ERROR]: 应用程序启动失败
        public const int EXITCODE_APP_START_ERROR = 10004;


        //  退出码[APP_UPGRADE]: 应用程序升级
        public const int EXITCODE_APP_UPGRADE = 10005;


    }
}
