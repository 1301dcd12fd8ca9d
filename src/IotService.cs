/*
 * Sends JSON POST requests to an IoT platform and hands back its reply. IotInternalcall fills
 * placeholders in the body, posts to the platform address from the business service and
 * deserializes the reply into a Status. IotInternalCallInfluxdb builds its address from a
 * configured IP on port 10021 and returns the raw text. Both methods throw when the body is blank
 * or when the HTTP helper reports an error.
 */
using Newtonsoft.Json;
using Panda.Common;
using Panda.Common.JSONResult;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 物联平台
    /// </summary>
    public class IotService : IIotService, IScopedAutoDIable, IAutoDIable
    {
        private readonly IBusinessService _business;    //获取配置项
        private readonly IDapperService _db;
        public IotService(IBusinessService businessService,
            IDapperService db)
        {
            this._business = businessService;
            _db = db;
        }

        /// <summary>
        /// 发送内部调用
        /// </summary>
        /// <param name="url">http物联接口地址，如GetZones</param>
        /// <param name="content">json 包体</param>
        /// <param name="cus">自定义需要替换的包体，字典里面的value要转成string，不用再区分类型，统一格式化，如：new Dictionary<string, string>() { { ":PageIndex", "1" }, { ":PageSize", "20" }  }</param>
        public async Task<Status> IotInternalcall(string url, string content, Dictionary<string, string> cus = null)
        {
            if (string.IsNullOrWhiteSpace(content))
                throw new Exception($"content内容不能为空!");
            if (cus != null)
            {
                foreach (var item in cus)
                {
                    // The key is matched together with its surrounding quotes, so the value is
                    // inserted unquoted: {"PageIndex":":PageIndex"} with {":PageIndex","1"}
                    // becomes {"PageIndex":1}. A string value must therefore carry its own quotes.
                    content = content.Replace($"\"{item.Key}\"", item.Value);
                }
            }
            string iotPlatformEndPoint = await _business.GetIotPlatformUrl("");//获取物联平台地址 
            string error = string.Empty;
            // Failure is reported through the ref error string, not by an exception, so it is
            // checked before the reply is parsed.
            string r = HttpHelper.HttpPost($"{iotPlatformEndPoint}/{url}", "", content, ref error, null);
            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new Exception($"调用物联方法【{url}】失败：{error}");
            }
            return JsonConvert.DeserializeObject<Status>(r);
        }
        /// <summary>
        /// 调用物联平台的 Influxdb 接口
        /// </summary>
        /// <param name="url">Influxdb 接口方法名</param>
        /// <param name="content">json 包体</param>
        public async Task<string> IotInternalCallInfluxdb(string url, string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                throw new Exception($"content内容不能为空!");
            string endPoint = await _business.GetSysConfigurateValue("物联平台IP", "");//获取物联平台地址
            endPoint = $"http://{endPoint}:10021/api/Influxdb";
            string error = string.Empty;
            string r = HttpHelper.HttpPost($"{endPoint}/{url}", "", content, ref error, null);
            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new Exception($"调用物联方法【{url}】失败：{error}");
            }
            // The reply is returned as raw text, with no deserialization.
            return r;
        }

    }
}
