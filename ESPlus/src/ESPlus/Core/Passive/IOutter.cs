/*
 * Set-only slots for the contract helper and transceiver an implementer uses.
 */
using ESFramework.Passive;

namespace ESPlus.Core.Passive
{
    public interface IOutter
    {
        IPlusContractHelper PlusContractHelper { set; }
        IMessageTransceiver MessageTransceiver { set; }
    }
}
