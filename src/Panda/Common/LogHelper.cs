using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;

namespace Panda.Common
{
    /// <summary>
    /// Static log: plain lines, business operations and calls to other servers, written
    /// through LoggerFactory (the program's logging, set by AddPandaCommon), or to the console
    /// while there is none.
    /// </summary>
    public static class LogHelper
    {
        public static ILoggerFactory LoggerFactory { get; set; }

        public static void Info(string message)
        {
            Write("Panda.Common.LogHelper", LogLevel.Information, null, message);
        }

        public static void Error(Exception ex, string message)
        {
            Write("Panda.Common.LogHelper", LogLevel.Error, ex, message);
        }

        /// <summary>
        /// An operation of the business: what it was, whether it succeeded, the detail and
        /// who did it.
        /// </summary>
        public static void AddBussinessLog(string operation, bool isSuccess, string content, string user = null)
        {
            Write("BussinessLog", isSuccess ? LogLevel.Information : LogLevel.Warning, null, $"{operation} {(isSuccess ? "成功" : "失败")} {content} {user}");
        }

        /// <summary>
        /// A call to another server: what it was, the data sent, whether it succeeded, the detail.
        /// </summary>
        public static void AddThirdLog(string operation, object data, bool isSuccess, string content)
        {
            Write("ThirdLog", isSuccess ? LogLevel.Information : LogLevel.Warning, null, $"{operation} {(isSuccess ? "成功" : "失败")} {content} {JsonConvert.SerializeObject(data)}");
        }

        private static void Write(string category, LogLevel level, Exception ex, string message)
        {
            if (LoggerFactory == null)
            {
                Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {category}: {message}{(ex == null ? "" : Environment.NewLine + ex)}");
                return;
            }
            LoggerFactory.CreateLogger(category).Log(level, ex, "{Message}", message);
        }
    }
}
