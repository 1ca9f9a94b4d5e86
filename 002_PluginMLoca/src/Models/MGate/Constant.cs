namespace Plugin.MLoca.Models.MGate
{
    /// <summary>
    /// 作为EpicGateway中的常量，定义了EpicGateway专用的诸多函数
    /// </summary>
    public class Constant
    {
        /// <summary>
        /// 网络数据包之中，包含开始标段与结束标段
        /// </summary>
        public const byte HEADER_SIZE = 0x10 - 0x06;
        /// <summary>
        /// 校验位与标尾，在原始数据包中，有两个字节
        /// </summary>
        public const byte FOOTER_SIZE = 2;
        /// <summary>
        /// 默认优先级
        /// </summary>
        public const PRIORITY DEFAULT_PRIORITY = PRIORITY.PRIORITY_LOW;
        /// <summary>
        /// 默认的版本号
        /// </summary>
        public const byte DEFAULT_FORMAT_VERSION = 0x01;
    }
}
