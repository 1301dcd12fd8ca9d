/*
 * Starts a manual statistics run for chosen device types, device codes and a time range. It reads
 * the site code from system configuration, packs it with the inputs into a JSON object and passes
 * that to GetResult under the name "ManualStatisticService". The status that GetResult returns
 * goes back to the caller.
 */
using Gridify;
using Gridify.EntityFramework;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Panda.BackendPermissions;
using Panda.BackendPermissions.ApplicationCore.Dtos;
using Panda.BackendPermissions.ApplicationCore.Entities;
using Panda.BackendPermissions.ApplicationCore.Managers;
using Panda.BackendPermissions.Infrastructure;
using Panda.Common;
using Panda.ConfCenter;
using Panda.Monitor.ApplicationCore;
using Panda.RedisService.RedisCore;
using Spire.Xls;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Devices = Panda.Monitor.ApplicationCore.Devices;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 设备管理相关
    /// </summary>
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// 手动统计
        /// </summary>
        /// <param name="deviceType">设备类型-英文逗号分隔</param>
        /// <param name="deviceCodeList">设备编码列表-英文逗号分隔</param>
        public async Task<Common.JSONResult.Status> ManualStatistic(string deviceType,string deviceCodeList,DateTime startTime, DateTime endTime)
        {
            Common.JSONResult.Status result = new Common.JSONResult.Status();
            try
            {
                // The site code comes from configuration rather than from the caller, and an empty
                // string is passed as the second argument.
                var siteCode = await _businessService.GetSysConfigurateValue("SiteCode", "");
                // Both times are turned into text with the current culture's default format, so
                // the string the statistics service receives depends on the culture of the calling
                // thread.
                dynamic paramObj = new
                {
                    deviceType = deviceType,
                    deviceCodeList= deviceCodeList,
                    startTime = startTime.ToString(),
                    endTime = endTime.ToString(),
                    siteCode = siteCode
                };
                // The service name and the serialized parameters are the only inputs GetResult
                // receives here.
                result = await GetResult("ManualStatisticService", Newtonsoft.Json.JsonConvert.SerializeObject(paramObj));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
    }
}
