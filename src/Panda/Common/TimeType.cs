namespace Panda.Common
{
    /// <summary>
    /// Unit of SqlFunctionHelper.DATE_ADD and DATE_DIFF.
    /// </summary>
    public enum TimeType
    {
        Second
    }
}
