/*
 * Server-side command contract with one operation, KickOut, taking a target user ID.
 */
namespace ESPlus.Application.Basic.Server
{
    public interface IBasicController
    {
        void KickOut(string targetUserID);
    }
}
