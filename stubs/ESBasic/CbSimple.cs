// Stand-in for the ESBasic library: a small working replacement written from its callers.
namespace ESBasic
{
    public delegate void CbSimple();
}
