namespace Panda.Common
{
    /// <summary>
    /// JSON envelope of the other servers' answers; code 0 means success.
    /// </summary>
    public class ResponseBase<T>
    {
        public int code { get; set; }

        public T data { get; set; }
    }
}
