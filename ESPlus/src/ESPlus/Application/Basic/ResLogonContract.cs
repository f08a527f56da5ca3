using ESBasic;

namespace ESPlus.Application.Basic
{
    /// <summary>
    /// 登陆的响应数据格式
    /// </summary>
    public class ResLogonContract : LogonResponse
    {
        /// <summary>
        /// This class adds no state of its own. Both constructors pass everything straight to
        /// LogonResponse.
        /// </summary>
        public ResLogonContract()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="result"></param>
        /// <param name="failureCause"></param>
        /// <param name="P2P"></param>
        /// <param name="group"></param>
        /// <param name="useAsP2PServer"></param>
        public ResLogonContract(LogonResult result, string failureCause, bool P2P, bool group, bool useAsP2PServer)
            : base(result, failureCause, P2P, group, useAsP2PServer)
        {
        }
    }
}
