/*
 * Serves user groups: it pages group records, lists each group's devices or users, lists the
 * devices a user may see by device type, and links users and devices to a group. Each query takes
 * base SQL from AuthoritySql, DeviceSql or SysSettingSql and appends optional filters. The queries
 * return flat joined rows with one row per group-member pair, and the code folds them into nested
 * lists, matching groups by ID and members by code. Device names come from per-type ledger tables,
 * found through a second query built as a union.
 */
using Gridify;
using Gridify.EntityFramework;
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
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Devices = Panda.Monitor.ApplicationCore.Devices;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 分组服务类
    /// </summary>
    public class GroupService : IGroupService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// 分组
        /// </summary>
        private readonly IFlowGroupRepository _groupRepository;
        /// <summary>
        /// 流程平台数据库操作
        /// </summary>
        private readonly IBusinessService _businessService;
        /// <summary>
        /// 自定义多库操作类
        /// </summary>
        private readonly IDapperService _dapperService;
        /// <summary>
        /// 用户角色
        /// </summary>
        private readonly IFlowUserRoleReposiroty _flowUserRoleReposiroty;
        /// <summary>
        /// All four collaborators come from dependency injection and are stored as they are, with
        /// no null checks.
        /// </summary>
        public GroupService(IDapperService dapperService,IBusinessService businessService, IFlowGroupRepository groupRepository
            ,IFlowUserRoleReposiroty flowUserRoleReposiroty)
        {
            this._businessService = businessService;
            this._groupRepository = groupRepository;
            this._dapperService = dapperService;
            this._flowUserRoleReposiroty = flowUserRoleReposiroty;
        }

        /// <summary>
        /// 获取分组信息
        /// </summary>
        /// <param name="groupIDs">分组ID</param>
        public async Task<Common.PagedList<GroupInfo>> GetGroupsInfo(string groupIDs, string queryInfo, int pageIndex, int pageSize)
        {
            PagedList<Flow_Groups> result;
            var whereHql = "";
            // The pattern accepts only comma-separated digit runs such as "3,15,7". It rejects
            // spaces, empty items like "3,,7" and a trailing comma, while a blank value skips the
            // check and leaves the query unfiltered.
            Regex validReg = new Regex(@"^\d+((,){1}\d+)*$");
            if (!string.IsNullOrWhiteSpace(groupIDs) && !validReg.Match(groupIDs).Success)
                throw new Exception("分组ID格式错误");
            if (!string.IsNullOrWhiteSpace(groupIDs))
                whereHql = " and 机构ID in @Ids";
            if (!string.IsNullOrWhiteSpace(queryInfo))
                whereHql += " and 名称 like @queryInfo";
            var sql = AuthoritySql.Get_GroupInfo() + whereHql;
            // Rows are ordered by GroupID ascending, and the page figures are copied unchanged
            // into the GroupInfo page.
            result = await _dapperService.QueryPageAsync<Flow_Groups>(sql, "GroupID asc", pageIndex, pageSize,param: new { Ids = DBTool.ToStringArray(groupIDs), queryInfo = "%" + queryInfo + "%" });
            var res = new PagedList<GroupInfo>()
            {
                PageIndex = result.PageIndex,
                PageSize = result.PageSize,
                TotalCount = result.TotalCount,
                TotalPages = result.TotalPages,
            };
            // Type and Level are converted to strings, and the entity's Comment is exposed as
            // Remark.
            res.list = result.list.Select(w => new GroupInfo
            {
                Name = w.Name,
                Remark = w.Comment,
                Description = w.Description,
                Type = w.Type.ToString(),
                Level = w.Level.ToString(),
                Code = w.Code,
                GroupId = w.GroupID
            }).ToList();
            return res;
        }
        /// <summary>
        /// 删除数据
        /// </summary>
        public async Task<bool> DeleteGroup(int groupId)
        {
            var res = await _groupRepository.DeleteGroup(groupId);
            return res;
        }

        /// <summary>
        /// 获取分组下的设备列表
        /// </summary>
        /// <param name="groupsID">分组ID</param>
        public async Task<List<GroupInfo>> GetDeviceByGroup(string groupsID,bool getInfo)
        {
            Regex validReg = new Regex(@"^\d+((,){1}\d+)*$");
            if (!string.IsNullOrWhiteSpace(groupsID) && !validReg.Match(groupsID).Success)
                throw new Exception("分组ID格式错误");
            var response = new List<GroupInfo>();

            string where2 = "";
            if (!string.IsNullOrWhiteSpace(groupsID))
                where2 = " and g.机构ID in @ids";
            var sql = DeviceSql.Get_DeviceGroup() + where2;
            // The query yields one row per group-device pair. A group with no devices still yields
            // one row, whose DeviceCode is blank.
            var res = await _dapperService.QueryAsync<GroupInfo>(sql, new { ids = DBTool.ToStringArray(groupsID) }) ;
            if (!res.Any())
                return response;
            //总分台账
            var dic = new Dictionary<string,List<string>>();
            foreach(var info in res)
            {
                //添加组信息
                var group = response.Find(a => a?.GroupId == info.GroupId);
                if(group == null)
                {
                    group = info;
                    response.Add(group);
                }
                //添加设备
                if(!string.IsNullOrWhiteSpace(info.DeviceCode))
                {
                    // A device code is added once per group, so repeated rows for the same pair do
                    // not create duplicates.
                    var device = group.DeviceLists.Find(a => a?.Code == info.DeviceCode);
                    if (device == null)
                    {
                        device = new Devices()
                        {
                            Code = info.DeviceCode,
                            Type = info.DeviceType
                        };
                        group.DeviceLists.Add(device);
                        // dic maps each ledger table name to the distinct device codes stored in
                        // it. A code that belongs to two groups is still listed only once in its
                        // table's list.
                        if (!dic.ContainsKey(info.LedgerTable))
                        {
                            dic[info.LedgerTable] = new List<string>();
                        }
                        if (dic[info.LedgerTable].Find(a => a == info.DeviceCode) == null)
                        {
                            dic[info.LedgerTable].Add(info.DeviceCode);
                        }
                    }
                }
            }
            //循环查询台账的设备
            if(getInfo && dic.Count > 0)
            {
                var totalSql = new List<string>();
                var codeParams = new Dictionary<string, object>();
                foreach(var kv in dic)
                {
                    // Each ledger table gets its own list parameter (codes0, codes1, …), and the
                    // table name itself is joined into the SQL text. For two tables A and B this
                    // gives "select … from A where 编码 in @codes0" union "select … from B where 编码
                    // in @codes1".
                    var paramName = "codes" + codeParams.Count;
                    codeParams[paramName] = kv.Value;
                    totalSql.Add("select * from ( select 编码, 设备名称, 设备简称 from " + kv.Key + " where 编码 in @" + paramName + " ) t");
                }
                // union removes rows that are exact duplicates across the per-table selects.
                var conSql = string.Join(" union ", totalSql);
                var devList =await _dapperService.QueryAsync(conSql, codeParams);
                if (devList == null)
                {
                    throw new Exception("设备名称获取失败！");
                }
                foreach(DataRow row in devList.Rows)
                {
                    var code = Panda.Common.DBTool.ToString(row["编码"]);
                    // The same device code can sit in several groups, so every group is searched
                    // and each matching device gets the name.
                    foreach(var info in response)
                    {
                        var foundDeivice = info.DeviceLists.Find(x => x?.Code == code);
                        if(foundDeivice != null)
                        {
                            foundDeivice.Name = Panda.Common.DBTool.ToString(row["设备名称"]);
                            // ShortName falls back to the full device name when the short name is
                            // empty.
                            foundDeivice.ShortName = Panda.Common.DBTool.ToString(row["设备简称"]) == "" ? Panda.Common.DBTool.ToString(row["设备名称"]) : Panda.Common.DBTool.ToString(row["设备简称"]);
                        }
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// 获取分组下的用户
        /// </summary>
        public async Task<List<GroupInfo>> GetUsersByGroup(string groupIds)
        {
            var response = new List<GroupInfo>();
            string where2 = "";
            if (!string.IsNullOrWhiteSpace(groupIds))
                where2 = " and g.机构ID in @ids";
            var sql = AuthoritySql.Get_UsersByGroup() + where2;
            var res = await _dapperService.QueryAsync<GroupInfo>(sql, new { ids = DBTool.ToStringArray(groupIds) });
            // Unlike GetDeviceByGroup, finding no rows here raises an error instead of returning
            // an empty list.
            if (!res.Any())
                throw new Exception("无分组信息！");
            foreach(var info in res)
            {
                //添加组信息
                var group = response.Find(a => a.GroupId == info.GroupId);
                if (group == null)
                {
                    group = info;
                    response.Add(group);
                }
                //添加用户
                if (!string.IsNullOrWhiteSpace(info.UserId))
                {
                    var user = group.UserLists.Find(a => a?.UserId == info.UserId);
                    if (user == null)
                    {
                        user = new UserList()
                        {
                            UserId = info.UserId,
                            UserName = info.UserName,
                            DeptID = info.DeptID,
                            DeptName = info.DeptName
                        };
                        group.UserLists.Add(user);
                    }
                }
            }
            return response;
        }
        /// <summary>
        /// 获取用户设备集合
        /// </summary>
        /// <param name="deviceTypes">设备类型集合</param>
        public async Task<List<DeviceModel>> GetDevicesByUser(int userId,string deviceTypes)
        {
            var response = new List<DeviceModel>();
            // The permission SQL returned for the user gives the device codes that user may
            // access. A blank result means no permission query applies, so an empty list is
            // returned.
            var deviceSql = await _businessService.GetPermissionSql(userId, ConfigHelper.WorkflowConnectionString, 0);
            if (string.IsNullOrWhiteSpace(deviceSql))
                return response;
            var deviceCodeList = new List<string>();
            var res = await _dapperService.QueryAsync(deviceSql, null);
            // Rows with a null 设备编码 are skipped.
            foreach (DataRow row in res.Rows)
            {
                if (!row.IsNull("设备编码"))
                    deviceCodeList.Add(row["设备编码"].ToString());
            }
            if (!deviceCodeList.Any())
                return response;
            // Only top-level device types, whose parent type name is null or empty, are
            // considered. The optional deviceTypes list narrows them further.
            var where2 = " and (父类型名称 is null or 父类型名称 = '')";
            if (!string.IsNullOrWhiteSpace(deviceTypes))
                where2 += " and 设备类型 in @deviceTypes";
            var sqlId = SysSettingSql.GET_IotSetting() + where2;
            var iotTypes = await _dapperService.QueryAsync<IotDeviceTypeConfig>(sqlId, new { deviceTypes = DBTool.ToStringArray(deviceTypes) }) ;
            if (!iotTypes.Any())
                return response;

            //循环查询设备台账，拼接sql
            var totalSql = new List<string>();
            foreach (var info in iotTypes)
            {
                if (!string.IsNullOrWhiteSpace(info.AccountTableName))
                {
                    // Each type that has a ledger table gets one select. The type, group name and
                    // table name are written into it as literals, and the display name uses the
                    // short name when it is non-empty. For type "X" with table T it reads "select
                    // 'X' as 设备类型, … from T where 编码 in @codes".
                    string item = string.Format(" select '{0}' as 设备类型,'{1}' as 分组名称,'{2}' as 台账表名, CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,编码,父设备编码,坐标位置 from {2} where 编码 in @codes",
                info.DeviceType, info.GroupName, info.AccountTableName);
                    totalSql.Add(item);
                }
            }
            //查询设备
            var conSql = string.Join(" union all ", totalSql);
            var devList = await _dapperService.QueryAsync(conSql, new { codes = deviceCodeList });
            foreach (DataRow row in devList.Rows)
            {
                var type = DBTool.ToString(row["设备类型"]);
                var code = DBTool.ToString(row["编码"]);
                // Devices are grouped by device type. The first row of each type supplies the
                // group name and the ledger table name.
                var group = response.Find(a => a.DeviceType == type);
                if(group == null)
                {
                    group = new DeviceModel();
                    group.DeviceType = type;
                    group.GroupName = DBTool.ToString(row["分组名称"]);
                    group.TableName = DBTool.ToString(row["台账表名"]);
                    response.Add(group);
                }
                if(!string.IsNullOrWhiteSpace(code))
                {
                    // A code is kept once per type, along with its coordinates, display name and
                    // parent device code.
                    var device = group.DeviceList.Find(a => a.Code == code);
                    if (device == null)
                    {
                        device = new DevicesList();
                        device.Code = code;
                        device.Coordinate = DBTool.ToString(row["坐标位置"]);
                        device.DeviceName = DBTool.ToString(row["设备名称"]);
                        device.FatherCode = DBTool.ToString(row["父设备编码"]);
                        group.DeviceList.Add(device);
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// 分组关联用户
        /// </summary>
        public async Task GroupRelateUsers(UserGroup userList)
        {
            // Only the group ID is validated here. The user list is handed to the repository
            // unchecked.
            if (userList.GroupID < 1)
                throw new Exception("请正确传入分组ID和用户ID！");
            await _flowUserRoleReposiroty.GroupRelateUsers(userList);
        }

        /// <summary>
        /// 分组关联设备
        /// </summary>
        public async Task GroupRelateDevices(DeviceGroup groupList)
        {
            // The codes are parsed before the group ID check.
            var codes = DBTool.ToStringArray(groupList.Codes);
            if (groupList.GroupID < 1)
                throw new Exception("请正确传入分组ID!");
            // The group's relations are replaced as a whole. Every existing row for the group is
            // deleted, then one insert per code is added to the same SQL batch, so an empty code
            // list only clears the group.
            var sql = "delete from 配置_设备分组关系表 where 机构ID = @id;";
            var parameters = new Dictionary<string, object> { ["id"] = groupList.GroupID };
            var index = 0;
            foreach (var item in codes)
            {
                var paramName = "code" + index++;
                // Each code gets its own numbered parameter (code0, code1, …), and a null code is
                // stored as an empty string.
                parameters[paramName] = item ?? "";
                sql += $" insert into 配置_设备分组关系表 (机构ID,设备编码) values(@id,@{paramName}) ;";
            }
            var res = await _dapperService.ExecuteAsync(sql, parameters) ;
            // The check uses the affected-row count of the whole batch. Clearing a group that had
            // no rows, with no codes given, returns 0 and raises this error.
            if (res < 1)
                throw new Exception("分组设备关联失败！");
        }
    }
}
