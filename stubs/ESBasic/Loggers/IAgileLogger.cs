// Stand-in for the ESBasic library: only the type that IRapidEngine names.
namespace ESBasic.Loggers
{
    public interface IAgileLogger
    {
    }
}
