/*
 * One lookup from an integer message type to a service name string.
 */
namespace ESPlus.Core
{
    /// <summary>
    /// 用MessageType获取其对应的服务的类型名称。
    /// </summary>
    public interface IServiceTypeNameMatcher
    {
        string GetServiceName(int messageType);
    }
}
