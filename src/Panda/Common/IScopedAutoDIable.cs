namespace Panda.Common
{
    /// <summary>
    /// Marks a class that AddPandaCommon registers under each of its interfaces, scoped.
    /// </summary>
    public interface IScopedAutoDIable : IAutoDIable
    {
    }
}
