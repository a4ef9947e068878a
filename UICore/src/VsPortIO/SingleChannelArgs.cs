namespace UICore.VsPortIO
{
    /// <summary>
    /// 单个通道参数
    /// </summary>
    public class SingleChannelArgs
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="type"></param>
        public SingleChannelArgs(int type)
        {
            // Type is fixed at construction and has no setter.
            Type = type;
        }

        /// <summary>
        /// 版块类型
        /// </summary>
        public int Type { get; }
    }
}
