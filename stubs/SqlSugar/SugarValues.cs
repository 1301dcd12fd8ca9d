// Stand-in for the SqlSugarCore package (not served here): the small value types its callers use.
namespace SqlSugar
{
    /// <summary>
    /// A value handed into an async method and filled there, such as the total of ToPageListAsync.
    /// </summary>
    public class RefAsync<T>
    {
        public RefAsync()
        {
        }

        public RefAsync(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public static implicit operator RefAsync<T>(T value)
        {
            return new RefAsync<T>(value);
        }

        public static implicit operator T(RefAsync<T> value)
        {
            return value.Value;
        }

        public override string ToString()
        {
            return Value?.ToString();
        }
    }

    /// <summary>
    /// The result of a transaction run by UseTranAsync.
    /// </summary>
    public class DbResult<T>
    {
        public T Data { get; set; }
    }

    /// <summary>
    /// Functions for query lambdas. The queries run their lambdas in memory, so these are plain C#.
    /// </summary>
    public static class SqlFunc
    {
        public static bool IsNullOrEmpty(object thisValue)
        {
            return thisValue == null || thisValue.ToString() == "";
        }
    }
}
