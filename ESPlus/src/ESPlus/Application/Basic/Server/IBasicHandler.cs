/*
 * Server-side user check taking a system token, user ID and password; returns a bool and outputs a
 * failure cause string.
 */
namespace ESPlus.Application.Basic.Server
{
    public interface IBasicHandler
    {
        bool VerifyUser(string systemToken, string userID, string password, out string failureCause);
    }
}
