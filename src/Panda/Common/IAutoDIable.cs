namespace Panda.Common
{
    /// <summary>
    /// Marks a class that AddPandaCommon registers under each of its interfaces (transient).
    /// </summary>
    public interface IAutoDIable
    {
    }
}
