namespace ESPlus.Core
{
    /// <summary>
    /// The body of a message that carries nothing but its header.
    /// </summary>
    public class NullBodyContract
    {
    }
}
