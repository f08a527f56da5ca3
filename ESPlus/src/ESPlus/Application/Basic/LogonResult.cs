/*
 * Outcome of a logon; Succeed is 0, Failed is 1.
 */
namespace ESPlus.Application.Basic
{
    public enum LogonResult
    {
        Succeed = 0,
        Failed
    }
}
