/*
 * Prism event for service notifications. Each event carries an integer type code and an optional
 * protobuf payload wrapped in Any. Subscribers branch on EventType and unpack OriginalData into
 * the message type that goes with that code.
 */
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Prism.Events;

namespace Common.Events
{
    public class ServiceEvent : PubSubEvent<ServiceEventArgs>
    {
    }

    public class ServiceEventArgs
    {
        /// <summary>
        /// The codes are not contiguous (0x0 to 0x6, then 0xB and 0xC), so a new code has to be
        /// checked against every existing constant.
        /// </summary>
        public const int TEST_EVENT_TYPE = 0x0;
        /// <summary>
        /// 服务状态发生改变
        /// </summary>
        public const int STATUS_CHANGED_EVENT_TYPE = 0x1;
        /// <summary>
        /// 服务状态发生改变2
        /// </summary>
        public const int STATUS_CHANGED_EVENT2_TYPE = 0xB;
        /// <summary>
        /// ApiToken改变
        /// </summary>
        public const int API_TOKEN_CHANGED_EVENT_TYPE = 0xC;
        /// <summary>
        /// 计数器完成
        /// </summary>
        public const int COUNTER_CHANGED_ALL_EVENT_TYPE = 0x2;
        /// <summary>
        /// 监控
        /// </summary>
        public const int MONITORING_EVENT_TYPE = 0x3;
        /// <summary>
        /// 更新页面选中结果
        /// </summary>
        public const int UPDATE_CHECKED_EVENT_TYPE = 0x4;
        /// <summary>
        /// 续费状态改变
        /// </summary>
        public const int CHANGE_RENEWAL_EVENT_TYPE = 0x5;
        /// <summary>
        /// 上次续费错误信息
        /// </summary>
        public const int ERROR_INFO_EVENT_TYPE = 0x6;

        private readonly int eventType;
        private readonly Any originalData;


        /// <summary>
        /// The payload is stored exactly as given; it may already be packed, or it may be null.
        /// </summary>
        public ServiceEventArgs(int eventType, Any originalData)
        {
            this.eventType = eventType;
            this.originalData = originalData;
        }
        public ServiceEventArgs(int eventType, IMessage originalData)
        {
            this.eventType = eventType;
            // Packs any protobuf message into Any. A null message stays null, so OriginalData may
            // be null with either constructor.
            this.originalData = originalData == null ? null : Any.Pack(originalData);
        }

        public int EventType => eventType;
        public Any OriginalData => originalData;
    }
}
