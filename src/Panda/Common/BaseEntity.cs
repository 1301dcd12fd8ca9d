namespace Panda.Common
{
    /// <summary>
    /// Base class of the mapped entities. The code reads no member of it.
    /// </summary>
    public class BaseEntity
    {
    }
}
