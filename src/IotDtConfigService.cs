/*
 * Builds the device type list from the business service's type configuration. It can filter the
 * list by name, count stations per type through one SQL union, attach legends and nest the list
 * into a tree. The tree step comes last because it removes child entries from the flat list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    public class IotDtConfigService : IIotDtConfigService, IScopedAutoDIable, IAutoDIable
    {
        private readonly IBusinessService _businessService;
        private readonly IDapperService _db;
        public IotDtConfigService(IBusinessService cacheService, IDapperService db)
        {
            _businessService= cacheService;
            _db= db;
        }

        /// <summary>
        /// Returns the flat list, or with isTree only the top-level entries holding their children.
        /// It throws when the configuration has no types at all, but a query that matches nothing
        /// yields an empty list.
        /// </summary>
        public async Task<List<DeviceType>> GetDeviceTypes(string query,bool isTree,int userId, bool userAccess,bool IsShowCount,bool IsDeviceLegend)
        {
            var types = await _businessService.GetDeviceTypeConfigList("");
            if (types == null || types.Count == 0)
            {
                throw new Exception($"[配置_物联设备类型配置表] 暂无数据！");
            }

            if (!string.IsNullOrWhiteSpace(query))
            {
                types=types.Where(w=>w.DeviceType.Contains(query)).ToList();
            }
            string authSql = "";

            // The permission join applies only with account access on, a positive userId and
            // non-blank permission SQL; otherwise every undeleted station counts.
            if (userAccess&& userId>0)
            {
                string auth=await _businessService.GetPermissionSql(userId,"");
                if (!string.IsNullOrWhiteSpace(auth))
                {
                    authSql = $"inner join ({auth})u on sta.code = u.设备编码";
                }
            }
            IEnumerable<DeviceType> counts = null;
            if (IsShowCount && types.Count > 0)
            {  
                var sb = new StringBuilder();
                foreach (var item in types)
                {
                    sb.AppendLine($@"select count(1) Count, '{item.DeviceType}' TypeName from {item.AccountTableName} s 
                                        inner join SCADA_Station sta on s.编码 = sta.code 
                                        {authSql}
                                        where s.是否删除 = 0 union");
                }           
                // Each per-type select ends in " union" plus the newline AppendLine adds, 7
                // characters in all, so cutting the last 7 leaves a valid statement; with every
                // type filtered out by the query there is nothing to count.
                counts=await _db.QueryAsync<DeviceType>(sb.ToString().Substring(0,sb.Length-7));
            }
            // IsLeaf here means the type names a parent. Count falls back to 0 when counting was
            // skipped or the type had no row in the result.
            List<DeviceType> deviceTypes = types.Select(w => new DeviceType()
            {
                TypeName = w.DeviceType,
                Name = w.DeviceType,
                PTypeName = w.ParentDeviceType,
                Parent = w.ParentDeviceType,
                Count=counts?.FirstOrDefault(x=>x.TypeName==w.DeviceType)?.Count??0,
                IsLeaf = !string.IsNullOrEmpty(w.ParentDeviceType)
            }).ToList();
            // Legends are matched by type name; a type with no row in the monitoring model
            // configuration keeps a null legend.
            if (IsDeviceLegend)
            {
                var sql = @"select 设备图例 DeviceLegend, 设备类型 TypeName from 配置_设备监控模型配置表 where 设备类型 in @types";
                var legends = await _db.QueryAsync<DeviceType>(sql,new { types=deviceTypes.Select(x=>x.TypeName).Distinct() });
                foreach (var item in deviceTypes)
                {
                    item.DeviceLegend = legends.FirstOrDefault(x=>x.TypeName==item.TypeName)?.DeviceLegend;
                }
            }
            if (isTree)
            {
                // Walking backwards lets an entry be removed without shifting the entries still to
                // visit. For example, [A, B with parent A] visits B first, appends it to
                // A.Children and removes it, leaving [A].
                for (int i = deviceTypes.Count - 1; i >= 0; i--)
                {
                    if (deviceTypes[i].IsLeaf)
                    {
                        var parent = deviceTypes.Find(item => item.TypeName == deviceTypes[i].PTypeName);
                        if (parent != null)
                        {
                            parent.Children.Add(deviceTypes[i]);
                            deviceTypes.Remove(deviceTypes[i]);
                        }
                        else
                        {
                            // Find searches only the entries still at top level, so a type whose
                            // parent is absent, or was already moved under another entry, stays at
                            // top level and is marked as not a leaf.
                            deviceTypes[i].IsLeaf = false;
                        }
                    }
                }
            }
            return deviceTypes;
        }
    }
}
