namespace Panda.Common.JSONResult
{
    /// <summary>
    /// Result of an IoT-platform call; statusCode "0000" means success.
    /// </summary>
    public class Status
    {
        public string statusCode { get; set; }

        public string info { get; set; }

        public string errMsg { get; set; }
    }
}
