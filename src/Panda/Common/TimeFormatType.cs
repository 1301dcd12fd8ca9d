namespace Panda.Common
{
    /// <summary>
    /// Granularity of SqlFunctionHelper.DATE_FORMAT.
    /// </summary>
    public enum TimeFormatType
    {
        Second,
        Minute,
        Hour,
        Day
    }
}
