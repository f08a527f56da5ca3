// Stand-in for the ESFramework library: a small working replacement written from its callers.
namespace ESFramework.Engine.ContractStyle.Text
{
    public class DefaultStringEncoder : IStringEncoder
    {
        public static readonly DefaultStringEncoder Instance = new DefaultStringEncoder();
    }
}
