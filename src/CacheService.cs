/*
 * Loads the full device type configuration list and two system configuration values through
 * IBusinessService and stores them in the injected IMemoryCache under the fixed keys
 * "allTypeList", "priority" and "siteCode", so later readers can get them without going back to
 * the business layer.
 */
using Panda.Common;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public class CacheService : ICacheService, IScopedAutoDIable, IAutoDIable
    {
        private readonly IBusinessService _businessService;
        private readonly IMemoryCache _cache;

        public CacheService(IBusinessService businessService, IMemoryCache cache)
        {
            _businessService = businessService;
            _cache = cache;
        }

        /// <summary>
        /// The three loads are awaited one after another, and each Set is called without entry
        /// options, replacing any earlier value under the same key, so calling this again refreshes
        /// all three entries.
        /// </summary>
        public async Task CommonCache()
        {
            List<IotDeviceTypeConfig> allIotDeviceTypeConfigs = await _businessService.GetDeviceTypeConfigList("");
            _cache.Set("allTypeList", allIotDeviceTypeConfigs);
            string priority = await _businessService.GetSysConfigurateValue("设备状态优先级", "");
            _cache.Set("priority", priority);
            string siteCode = await _businessService.GetSysConfigurateValue("SiteCode", "");
            _cache.Set("siteCode", siteCode);
        }
    }
}
