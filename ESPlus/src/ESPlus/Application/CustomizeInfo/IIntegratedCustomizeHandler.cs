/*
 * Extends ICustomizeHandler with a test of whether a given integer information type is handled.
 */
namespace ESPlus.Application.CustomizeInfo
{
    public interface IIntegratedCustomizeHandler : ICustomizeHandler
    {
        bool CanHandle(int informationType);
    }
}
