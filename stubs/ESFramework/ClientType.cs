// Stand-in for the ESFramework library: a small working replacement written from its callers.
namespace ESFramework
{
    public enum ClientType
    {
        DotNET = 0
    }
}
