/*
 * Holds app-wide constants: the default language code, startup and mode markers, the keys that
 * name dialog hosts, and the default page size.
 */
using Serilog;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace UICore
{
    /// <summary>
    /// 全局常量类
    /// </summary>
    public static class GlobalConstant
    {
        public const string DEFAULT_LANG = "en";

        /// <summary>
        /// 启动参数，用于MainWindow，表明app启动时是windows auto startup启动还是用户主动启动
        /// </summary>
        public const string LOAD = "load";

        public const string APP_ACTIVE = "APP_ACTIVE";

        public const string OFFLINE_MODE = "OFFLINE_MODE";

        /// <summary>
        /// 对话框显示标识
        /// </summary>
        public const string DIALOG1_SHOW = "DIALOG1_SHOW";
        /// <summary>
        /// DIALOG1_SHOW to DIALOG4_SHOW are also gathered, in this order, in the DIALOGs array.
        /// CloudMainWindow opens its Setting and Version dialogs under DIALOG1_SHOW.
        /// </summary>
        public const string DIALOG2_SHOW = "DIALOG2_SHOW";
        public const string DIALOG3_SHOW = "DIALOG3_SHOW";
        public const string DIALOG4_SHOW = "DIALOG4_SHOW";

        /// <summary>
        /// 默认分页大小
        /// </summary>
        public const int DEFAULT_PAGE_SIZE = 10;

        /// <summary>
        /// 对话框资源字典名集合
        /// </summary>
        public static readonly string[] DIALOGs = new string[] {
            DIALOG1_SHOW,
            DIALOG2_SHOW,
            DIALOG3_SHOW,
            DIALOG4_SHOW
        };
    }
}
