/*
 * Serves the device-permission screens: it lists and pages device groups, a group's users and the
 * devices granted to a group or user, saves changes to those grants, counts them per group, user,
 * device or device type, and exports or imports grant lists as Excel files. Most queries start
 * from SQL text returned by AuthoritySql and are extended by appending " and ..." fragments, so
 * each fragment relies on that base text ending inside an open WHERE clause and defining the
 * aliases it names. Values travel as named parameters to the injected Dapper service, which also
 * pages results given an order-by string. Device queries are built from one SELECT per device-type
 * config's ledger table, so the type configs must be fetched from the business service first. The
 * delete, save and import paths write a business log entry after their changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;
using Panda.ConfCenter;

namespace Panda.Monitor.ApplicationCore
{
    public class DeviceAccessService : IDeviceAccessService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// All six dependencies arrive through the constructor and are never reassigned;
        /// _dapperService runs the raw SQL, does paging and checks whether a table exists.
        /// </summary>
        private readonly IDapperService _dapperService;
        private readonly IFlowGroupRepository _groupRepository;
        private readonly IBusinessService _businessService;
        private readonly IFlowUserRoleReposiroty _flowUserRoleReposiroty;
        private readonly IDeviceGroupAccessRepository _deviceGroupAccessRepository;
        private readonly IDeviceUserAccessRepository _deviceUserAccessRepository;


        public DeviceAccessService(IDapperService dapperService, IBusinessService businessService, IFlowGroupRepository groupRepository, IFlowUserRoleReposiroty flowUserRoleReposiroty,
            IDeviceGroupAccessRepository deviceGroupAccessRepository, IDeviceUserAccessRepository deviceUserAccessRepository)
        {
            _businessService = businessService;
            _groupRepository = groupRepository;
            _dapperService = dapperService;
            _flowUserRoleReposiroty = flowUserRoleReposiroty;
            _deviceGroupAccessRepository = deviceGroupAccessRepository;
            _deviceUserAccessRepository = deviceUserAccessRepository;
        }

        /// <summary>
        /// 获取所有设备分组
        /// </summary>
        public async Task<PagedList<DeviceAccessGroup>> GetGroupsInfo(string groupName, int userID, int loginUserId, bool userAccess, string deviceCode, int pageIndex, int pageSize)
        {
            // Both lookups below assign the same `group` variable, so allowing both would let the
            // device lookup silently replace the user's.
            if (userID != 0 && !string.IsNullOrEmpty(deviceCode))
                throw new ArgumentException("不能同时指定用户和设备");
            var queryWhere = "";
            if (!string.IsNullOrWhiteSpace(groupName))
            {
                // The like parameter is always built as "%" + groupName + "%", but it is only
                // referenced when this clause is appended.
                queryWhere = queryWhere + " and 名称 like @queryInfo";
            }
            // The base text depends on the logged-in user and on whether the list is limited to
            // that user's access; the name filter goes after it.
            var sql = AuthoritySql.GetGroupInfo(loginUserId, userAccess) + queryWhere;
            // Pages are ordered newest GroupID first; userID and loginUserId are passed whether or
            // not the base text references them.
            var groupList = await _dapperService.QueryPageAsync<DeviceAccessGroup>(sql, "GroupID desc", pageIndex, pageSize, new { queryInfo = "%" + groupName + "%", userID = userID, loginUserId = loginUserId });
            DeviceAccessGroup group = null;
            //指定用户
            if (userID != 0)
            {
                // When a user is given, a single group row for that user is fetched, or null if
                // none.
                var sql1 = AuthoritySql.GetUserGroupInfo();
                group = await _dapperService.QueryFirstOrDefaultAsync<DeviceAccessGroup>(sql1, new { userID = userID });
            }
            //指定设备
            if (!string.IsNullOrEmpty(deviceCode))
            {
                var sql2 = AuthoritySql.GetDeviceGroupInfo();
                group = await _dapperService.QueryFirstOrDefaultAsync<DeviceAccessGroup>(sql2, new { deviceCode = deviceCode });
            }
            //组装数据
            if (group != null)
            {
                var groups = new List<DeviceAccessGroup>();
                if (pageIndex <= 1)
                    groups.Add(group);
                groups.AddRange(groupList.list);
                groupList.TotalCount += 1;
                groupList.list = groups;
            }
            return groupList;
        }

        /// <summary>
        /// 获取分组对应的用户列表
        /// </summary>
        /// <param name="groupID">分组ID</param>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每次显示条数</param>
        public async Task<PagedList<UserList>> GetGroupUsersInfo(int groupID, string deviceCode, int deptID, string query,
            int pageIndex, int pageSize)
        {
            // A device code switches to the device-based base query; both variants receive groupID
            // and deviceCode as parameters.
            var sql = !string.IsNullOrEmpty(deviceCode) ? AuthoritySql.GetGroupUsersInfoByDevice() : AuthoritySql.GetGroupUsersInfo();
            if (!string.IsNullOrEmpty(query))
                sql = sql + " and u.名称 like @queryInfo";
            if (deptID > 0)
            {
                // deptID is written into the SQL as integer text and only when positive, so 0 or a
                // negative value means every department.
                sql += string.Format(" and d.机构ID = {0}", deptID);
            }

            // Users are ordered by department, then by user ID.
            var userList = await _dapperService.QueryPageAsync<UserList>(sql, "DeptID, UserId", pageIndex, pageSize, new { groupID = groupID, deviceCode = deviceCode, queryInfo = "%" + query + "%" });
            return userList;
        }


        /// <summary>
        /// 获取设备权限信息
        /// </summary>
        public async Task<GroupDeviceInfoAll> GetGroupDevicesInfo(int groupID, int userID, int loginUserId, bool userAccess, string deviceType, string query, 
            int pageIndex, int pageSize, string state, string queryField)
        {
            // deviceType may hold several types separated by commas (it is split on ',' below);
            // when empty, the configs of all types are used, and an empty result aborts with an
            // exception.
            List<IotDeviceTypeConfig> configs;
            if(!string.IsNullOrEmpty(deviceType))
                configs = await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(deviceType);
            else
                configs = await _businessService.GetDeviceTypeConfigList();
            if (configs == null || configs.Count == 0)
                throw new Exception("请输入正确的DeviceType!");
            var sqlList = new List<string>();
            foreach (var item in configs)
            {
                // Each config contributes one SELECT of code, name, short name and parent code
                // from its ledger table, skipping rows marked deleted; AuthoritySql combines these
                // into the device source that the acc alias below refers to.
                sqlList.Add("SELECT 编码,设备名称,设备简称,父设备编码 FROM " + item.AccountTableName + " WHERE 是否删除=0");
            }
            var sql = "";
            // The base query is chosen by group first, then user; with neither, every device is
            // listed.
            if(groupID>0)
                sql = AuthoritySql.GetGroupDevices(sqlList);
            else if(userID>0)
                sql = AuthoritySql.GetGroupDevicesByUserID(sqlList);
            else
                sql = AuthoritySql.GetAllDevices(sqlList);
            // The deviceTypes parameter is deviceType split on commas, e.g. "A,B" gives ["A","B"],
            // which Dapper expands into the IN list.
            if (!string.IsNullOrEmpty(deviceType))
                sql = sql + " and l.设备类型 in @deviceTypes";
            // Without queryField the search text is a substring match on name or short name; with
            // queryField it becomes an exact match on that column, checked in every ledger table
            // and combined with UNION into a code list.
            if (!string.IsNullOrEmpty(query) && string.IsNullOrEmpty(queryField))
            {
                sql = sql + " and (acc.设备名称 like @queryInfo or acc.设备简称 like @queryInfo)";
            }
            else if (!string.IsNullOrEmpty(query) && !string.IsNullOrEmpty(queryField))
            {
                var deviceCodeSql = new List<string>();
                foreach (var item in configs)
                {
                    // The column name is wrapped in brackets with any ']' doubled; every
                    // configured ledger table must have that column or the statement fails.
                    deviceCodeSql.Add("select 编码 from " + item.AccountTableName + " where [" + queryField.Replace("]", "]]") + "] = @query ");
                }
                sql = sql + " and s.CODE in (" + string.Join("\n union \n", deviceCodeSql) + ")";
            }
            if (loginUserId > 0 && userAccess)
            {
                // Restricts to codes the logged-in user may see; the loginUserId parameter is
                // passed for this subquery.
                sql = sql + " and s.code in  (" + UserAuthSql.GetUserAuthCode() + ")";
            }

            if (userID > 0 || groupID > 0)
            {
                // The state filter applies only when a group or user is given: "已选" keeps devices
                // bound to it, "未选" keeps rows whose binding ID is null; any other value leaves
                // both. For "已选" a positive userID filters by user, otherwise by group.
                switch (state)
                {
                    case "已选":
                        sql = sql + (userID <= 0 ? " and 机构ID = @groupID" : " and 用户ID = @userID");
                        break;
                    case "未选":
                        sql = sql + (userID > 0 ? " and 用户ID is null" : " and 机构ID is null");
                        break;
                }
            }
            // Within each device type, bound devices sort before unbound ones because of "Checked
            // desc".
            var pages = await _dapperService.QueryPageAsync<GroupDeviceInfo>(sql, "Type,Checked desc,I,CODE", pageIndex,
                pageSize, new { groupID = groupID, userID = userID, loginUserId = loginUserId, deviceTypes = (deviceType ?? "").Split(','), queryInfo = "%" + query + "%", query = query });
            var infos = new GroupDeviceInfoAll();
            infos.Pages = pages;
            // DeviceTypes lists the whole types granted to the group or user; it stays unset when
            // neither is given.
            if (groupID > 0)
                infos.DeviceTypes = await _dapperService.QueryAsync<string>("select 设备类型 from 配置_设备类型权限关系表 where 机构ID = @groupID", new { groupID = groupID });
            else if (userID > 0)
                infos.DeviceTypes = await _dapperService.QueryAsync<string>("select 设备类型 from 配置_设备类型权限关系表 where 用户ID = @userID", new { userID = userID });
            return infos;
          
        }

        /// <summary>
        /// 删除分组
        /// </summary>
        public async Task<bool> DeleteGroup(int groupId, int userID)
        {
            // The repository result is logged with the operator's ID and the current time, whether
            // it is true or false.
            var success = await _groupRepository.DeleteGroup(groupId);
            LogHelper.AddBussinessLog("删除设备分组", success, string.Format("用户{0}删除设备分组{1}", userID, groupId),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            return success;
        }


        /// <summary>
        /// 保存分组或用户的权限
        /// </summary>
        /// <param name="userID">操作用户ID</param>
        /// <param name="userAccess">分组分配权限时是否给自己分配</param>
        /// <param name="data">出入参</param>
        public async Task<int> SaveAccessInfo(int userID, bool userAccess, DeviceAccessGroup data)
        {
            // success is never changed, so the log always records success and the method returns 0
            // unless an exception propagates.
            bool success = true;
            // GroupType picks which relation is edited: group, user, device or device type; any
            // other value only writes the log.
            if (data.GroupType == "分组")
            {
                // The group's user list is rewritten when users come with a positive group ID, or
                // whenever userAccess is set, in which case the operator's own ID is appended
                // (creating the list if it was null).
                if ((data.UserIds != null && data.GroupId > 0) || userAccess)
                {
                    var userGroup = new UserGroup();
                    userGroup.GroupID = data.GroupId;
                    if (userAccess)
                    {
                        if (data.UserIds == null)
                            data.UserIds = new List<string>() { userID.ToString() };
                        else
                            data.UserIds.Add(userID.ToString());
                    }
                    // Example: UserIds ["3","7"] with userAccess and operator 12 gives "3,7,12".
                    userGroup.UserIds = string.Join(",", data.UserIds);
                    await _flowUserRoleReposiroty.GroupRelateUsers(userGroup);
                }
                // Either an add list or a delete list is enough for the repository to be called;
                // it receives the whole request.
                if (data.AddDeviceCodes != null || data.DelDeviceCodes != null)
                {
                    await _deviceGroupAccessRepository.GroupRelateDevices(data);
                }
            }
            else if (data.GroupType == "用户")
            {
                if (data.AddDeviceCodes != null || data.DelDeviceCodes != null)
                {
                    await _deviceUserAccessRepository.UserRelateDevices(data);
                }
            }
            else if (data.GroupType == "设备")
            {
                // A device's user bindings are only touched when a user list is supplied.
                if (data.UserIds != null)
                {
                    await _deviceUserAccessRepository.DeviceRelateUsers(data);
                }
            }
            else if (data.GroupType == "设备类型")
            {
                // With no DeviceTypes nothing in this branch runs; group users are updated like
                // the group branch, but the operator is not added.
                if (data.DeviceTypes != null)
                {
                    if(data.UserIds!=null && data.GroupId>0)
                    {
                        var userGroup = new UserGroup();
                        userGroup.GroupID = data.GroupId;
                        userGroup.UserIds = string.Join(",", data.UserIds);
                        await _flowUserRoleReposiroty.GroupRelateUsers(userGroup);
                    }
                    
                    //绑定与机构下的用户拉取子设备
                    if (await _dapperService.ExistTable("FLOW_USER_Device"))
                    {
                        // Current type grants are read for the group or the user; GroupId and
                        // UserId are written in as numbers. This read must happen before the
                        // delete at the end of this branch, which removes these rows.
                        var sql = string.Format("select 设备类型 DeviceType,机构ID GroupID, 用户ID UserID from  配置_设备类型权限关系表 where 机构ID = {0} or 用户ID = {1}",data.GroupId,data.UserId);
                        var oldTypes = await _dapperService.QueryAsync<DeviceTypeAccess>(sql);
                        //需要新增绑定设备的
                        var add1s = data.DeviceTypes.Except(oldTypes.Select(x => x.DeviceType));
                        var del1s = oldTypes.Select(x => x.DeviceType).Except(data.DeviceTypes);
                        if (data.GroupId > 0)
                        {
                            if (add1s != null && add1s.Count() > 0)
                            {
                                // Cross-joins every station of the added types with every user of
                                // the group, inserting one row per user and station; e.g. 3 users
                                // and 4 stations give 12 rows.
                                sql = string.Format(@"insert into FLOW_USER_Device (UserId, StationId, DeviceCode)
                                            select r.用户ID UserId, t.Id StationId, t.code DeviceCode from
                                            (select s.Id, s.code from SCADA_Station s
                                            inner join 配置_物联设备类型配置表 p on s.LedgerID = p.ID
                                            where p.设备类型 in @deviceTypes) t, FLOW_USER_ROLE r
                                            where r.[机构ID] = {0}", data.GroupId);
                                await _dapperService.ExecuteAsync(sql, new { deviceTypes = add1s.ToList() });
                            }
                            if (del1s != null && del1s.Count() > 0)
                            {
                                // Removes the rows of every group member for stations whose type
                                // was dropped.
                                sql = string.Format(@"delete f from FLOW_USER_Device f 
                                            inner join SCADA_Station s on f.DeviceCode = s.code 
                                            inner join 配置_物联设备类型配置表 p on s.LedgerID = p.ID
                                            inner join FLOW_USER_ROLE r on r.用户ID = f.UserID
                                            where p.设备类型 in @deviceTypes and r.机构ID = {0}", data.GroupId);
                                await _dapperService.ExecuteAsync(sql, new { deviceTypes = del1s.ToList() });
                            }
                        }
                        else
                        {
                            if (add1s != null && add1s.Count() > 0)
                            {
                                // For a single user, every station of the added types is inserted
                                // for that user ID.
                                sql = string.Format(@"insert into FLOW_USER_Device (UserId, StationId, DeviceCode)
                                            select {0} UserId, s.Id StationId, s.code DeviceCode
                                            from SCADA_Station s
                                            inner join 配置_物联设备类型配置表 p on s.LedgerID = p.ID
                                            where p.设备类型 in @deviceTypes", data.UserId);
                                await _dapperService.ExecuteAsync(sql, new { deviceTypes = add1s.ToList() });
                            }
                            if (del1s != null && del1s.Count() > 0)
                            {
                                // Removes only this user's rows for stations of the dropped types.
                                sql = string.Format(@"delete f from FLOW_USER_Device f 
                                            inner join SCADA_Station s on f.DeviceCode = s.code 
                                            inner join 配置_物联设备类型配置表 p on s.LedgerID = p.ID
                                           where p.设备类型 in @deviceTypes and f.UserID = {0}", data.UserId);
                                await _dapperService.ExecuteAsync(sql, new { deviceTypes = del1s.ToList() });
                            }
                        }
                    }
                    
                    // The type grant table is replaced wholesale: existing rows for the group
                    // (when GroupId > 0) or the user are deleted, then every requested type is
                    // inserted.
                    var sql1 = AuthoritySql.DelDeviceTypeAuth(data.GroupId > 0);
                    await _dapperService.ExecuteAsync(sql1, new { groupId = data.GroupId, userId = data.UserId });
                    var values = new List<string>();
                    foreach (var devicetype in data.DeviceTypes)
                    {
                        if (data.GroupId > 0)
                            values.Add(string.Format("( '{0}', {1}, null)", devicetype?.Replace("'", "''"), data.GroupId));
                        else
                            values.Add(string.Format("( '{0}', null, {1})", devicetype?.Replace("'", "''"), data.UserId));
                    }
                    // An empty DeviceTypes list inserts nothing, so it clears every type grant for
                    // the group or user.
                    if (values.Count > 0)
                    {
                        sql1 = "INSERT INTO [配置_设备类型权限关系表]([设备类型], [机构ID], [用户ID]) VALUES " + string.Join(",", values);
                        await _dapperService.ExecuteAsync(sql1);
                    }

                }
            }
            // The log uses data.Name and records the operator, whatever branch ran.
            LogHelper.AddBussinessLog("添加设备分组", success, string.Format("用户{0}编辑了设备分组:{1}的信息", userID, data.Name),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            return 0;
        }

        /// <summary>
        /// 获取用户的权限设备
        /// </summary>
        public async Task<PagedList<GroupDeviceInfo>> GetUserAllDevices(int userID, string deviceType, string query,
            int pageIndex, int pageSize)
        {
            // Same config and ledger-table pattern as GetGroupDevicesInfo, with the same exception
            // when no configs are found.
            List<IotDeviceTypeConfig> configs;
            if (!string.IsNullOrEmpty(deviceType))
                configs = await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(deviceType);
            else
                configs = await _businessService.GetDeviceTypeConfigList();
            if (configs == null || configs.Count == 0)
                throw new Exception("请输入正确的DeviceType!");
            var sqlList = new List<string>();
            foreach (var item in configs)
            {
                sqlList.Add("SELECT 编码,设备名称,设备简称,父设备编码 FROM " + item.AccountTableName + " WHERE 是否删除=0");
            }
            // This base query exposes the type column through the alias ledger rather than l.
            var sql = AuthoritySql.GetUserDeviceList(sqlList);
            if (!string.IsNullOrEmpty(deviceType))
                sql = sql + " and ledger.设备类型 in @deviceTypes";
            if (!string.IsNullOrEmpty(query))
                sql = sql + " and (acc.设备名称 like @queryInfo or acc.设备简称 like @queryInfo)";
            // Results are paged by type, then code.
            return await _dapperService.QueryPageAsync<GroupDeviceInfo>(sql, "Type, Code", pageIndex, pageSize, new { userID, deviceTypes = (deviceType ?? "").Split(','), queryInfo = "%" + query + "%" });
        }

        /// <summary>
        /// 获取某个设备的所有关联用户
        /// </summary>
        public async Task<PagedList<UserList>> GetDeviceAllUsers(string deviceCode, string deptName, string query, int pageIndex, int pageSize)
        {
            // deptName may list several department names separated by commas, each matched
            // exactly.
            var sql = AuthoritySql.GetDeviceUserList();
            if (!string.IsNullOrEmpty(deptName))
                sql = sql + " and d.名称 in @deptNames";
            if (!string.IsNullOrEmpty(query))
                sql = sql + " and u.名称 like @queryInfo";
            return await _dapperService.QueryPageAsync<UserList>(sql, "DeptID, UserId", pageIndex, pageSize, new { deviceCode = deviceCode, deptNames = (deptName ?? "").Split(','), queryInfo = "%" + query + "%" });

        }

        /// <summary>
        /// 统计设备分组、用户或设备的权限数量
        /// </summary>
        public async Task<List<DeviceGroupNum>> GetAccessStatistic(string groupKey, string groupType, string statisticType, string query)
        {
            var sql = "";
            string whereStr = "";
            // "用户" counts devices per user, "设备" counts users per device; "分组" and any other value
            // fall to the group branch, where statisticType chooses between user and device
            // counts.
            switch (groupType)
            {
                //用户权限
                case "用户":
                    if (!string.IsNullOrEmpty(query))
                        whereStr = " and (s.Name like @queryInfo or s.ShortName like @queryInfo)";
                    sql = AuthoritySql.GetUserDeviceCount(groupKey, whereStr);
                    break;
                //设备权限
                case "设备":
                    if (!string.IsNullOrEmpty(query))
                        whereStr = "and u.名称 like @queryInfo";
                        sql = AuthoritySql.GetDeviceUserCount(groupKey, whereStr);
                    break;
                //分组权限
                case "分组":
                default:
                    if (statisticType == "用户")
                    {
                        if (!string.IsNullOrEmpty(query))
                            whereStr = " and u.名称 like @queryInfo";
                        sql = AuthoritySql.GetGroupDeptUserount(groupKey, whereStr);
                    }
                    if (statisticType == "设备")
                    {
                        if (!string.IsNullOrEmpty(query))
                            whereStr = " and (s.Name like @queryInfo or s.ShortName like @queryInfo)";
                        sql = AuthoritySql.GetGroupDeviceCount(groupKey, whereStr);
                    }
                    break;
            }
            // groupKey is handed to AuthoritySql for the chosen statement; only queryInfo goes as
            // a parameter.
            return (List<DeviceGroupNum>)await _dapperService.QueryAsync<DeviceGroupNum>(sql, new { queryInfo = "%" + query + "%" });
        }

        /// <summary>
        /// Returns the per-type device totals under the filters, each carrying the number of
        /// devices bound to the group, or to the user when groupID is not positive.
        /// </summary>
        public async Task<List<DeviceTypeNum>> GetDeiceTypeStatistic(int groupID, int userID, int loginUserId, bool userAccess, string deviceType, string query, string queryField)
        {
            var result = new List<DeviceTypeNum>();
            
            var querySql = "";
            if (!string.IsNullOrEmpty(deviceType))
                querySql = querySql + " and l.设备类型 in @deviceTypes";
            if (!string.IsNullOrEmpty(query) && string.IsNullOrEmpty(queryField))
            {
                querySql = querySql + " and (s.Name like @queryInfo or s.ShortName like @queryInfo)";
            }
            else if (!string.IsNullOrEmpty(query) && !string.IsNullOrEmpty(queryField))
            {
                var deviceCodeSql = new List<string>();
                // Configs are only loaded here when a field search needs the ledger tables.
                var configs = string.IsNullOrEmpty(deviceType) ? await _businessService.GetDeviceTypeConfigList() : await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(deviceType);
                foreach (var item in configs)
                {
                    deviceCodeSql.Add("select 编码 from " + item.AccountTableName + " where [" + queryField.Replace("]", "]]") + "] = @query ");
                }
                querySql = querySql + " and s.CODE in (" + string.Join("\n union \n", deviceCodeSql) + ")";
            }
            // The totals query uses the same filters plus the logged-in user's access rule.
            var sql = AuthoritySql.GetTotalDevice(querySql, loginUserId, userAccess);
            var totals = (List<DeviceTypeNum>)await _dapperService.QueryAsync<DeviceTypeNum>(sql, new { groupID = groupID, userID = userID, loginUserId = loginUserId, deviceTypes = (deviceType ?? "").Split(','), queryInfo = "%" + query + "%", query = query });
            // The binding filter is appended after the totals query has run, so only the
            // checked-count query uses it.
            querySql += groupID > 0 ? " and 机构ID = @groupID" : " and 用户ID = @userID";
            sql = groupID > 0 ? AuthoritySql.GetCheckedDevice(querySql) : AuthoritySql.GetCheckedDeviceByUserID(querySql);
            var checks = (List<DeviceTypeNum>)await _dapperService.QueryAsync<DeviceTypeNum>(sql, new { groupID = groupID, userID = userID, deviceTypes = (deviceType ?? "").Split(','), queryInfo = "%" + query + "%", query = query });
            // Each total takes Checked from the check row with the same TypeID; result order
            // follows totals. Example: totals for types 1 and 2, checks {TypeID 2, Checked 5}:
            // type 2 gets 5, type 1 keeps the value from the totals query.
            totals.ForEach(r =>
            {
                var check = checks.FirstOrDefault(item => item.TypeID == r.TypeID);
                if (check != null)
                    r.Checked = check.Checked;
                result.Add(r);
            });
            return result;

        }

        /// <summary>
        /// 导出设备权限
        /// </summary>
        public async Task<FileStreamInfo> ExportAccessDeviceList(int groupID, int userID, string deviceType,  string query,  string state, string queryField)
        {
            // Both IDs zero and both positive are rejected; the export always targets one group or
            // one user.
            if (groupID == 0 && userID == 0)
                throw new Exception("groupID 和 userID 不能同时为空！");
            if (groupID > 0 && userID > 0)
                throw new Exception("groupID 和 userID 不能同时大于0！");
            List<IotDeviceTypeConfig> configs;
            if (!string.IsNullOrEmpty(deviceType))
                configs = await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(deviceType);
            else
                configs = await _businessService.GetDeviceTypeConfigList();
            if (configs == null || configs.Count == 0)
                throw new Exception("请输入正确的DeviceType!");
            var sqlList = new List<string>();
            foreach (var item in configs)
            {
                sqlList.Add("SELECT 编码,设备名称,设备简称,父设备编码 FROM " + item.AccountTableName + " WHERE 是否删除=0");
            }
            // The base export query differs for group and user.
            var sql = AuthoritySql.GetExportDeviceSql(groupID>0, sqlList);
            if (!string.IsNullOrEmpty(deviceType))
                sql = sql + " and l.设备类型 in @deviceTypes";
            if (!string.IsNullOrEmpty(query) && string.IsNullOrEmpty(queryField))
            {
                sql = sql + " and (acc.设备名称 like @queryInfo or acc.设备简称 like @queryInfo)";
            }
            else if (!string.IsNullOrEmpty(query) && !string.IsNullOrEmpty(queryField))
            {
                var deviceCodeSql = new List<string>();
                foreach (var item in configs)
                {
                    deviceCodeSql.Add("select 编码 from " + item.AccountTableName + " where [" + queryField.Replace("]", "]]") + "] = @query ");
                }
                sql = sql + " and s.CODE in (" + string.Join("\n union \n", deviceCodeSql) + ")";
            }
            switch (state)
            {
                case "已选":
                    // Unlike the paged list, "未选" here excludes codes found in the relation table;
                    // the "is not null" matters because NOT IN against a list containing NULL
                    // returns no rows.
                    sql = sql + (userID <= 0 ? " and r.机构ID = @groupID" : " and 用户ID = @userID");
                    break;
                case "未选":
                    sql = sql + (userID > 0 ? " and s.CODE not in (select 设备编码 from 配置_设备用户关系表 where 用户ID = @userID and 设备编码 is not null)"
                        : " and s.CODE not in (select 设备编码 from 配置_设备分组关系表 where 机构ID = @groupID and 设备编码 is not null)");
                    break;
            }
            // Rows are ordered by device type for the spreadsheet.
            sql += " order by l.设备类型 ";
            FileStreamInfo streamInfo = new FileStreamInfo();
            var totals = await _dapperService.QueryAsync(sql, new { groupID = groupID, userID = userID, deviceTypes = (deviceType ?? "").Split(','), queryInfo = "%" + query + "%", query = query });
            // More than 60000 rows aborts before any file is written.
            if (totals.Rows.Count > 60000) 
                throw new Exception("超出最大支持导出数据条数");
            // The workbook is written to the temp folder and reopened for reading; the open stream
            // is handed to the caller, who owns disposing it.
            var fileName = ExcelHelper.Export2Excel(totals, state+ "设备列表", ConfigPath.CityTempSolutionPath);
            var fs = new FileStream(Path.Combine(ConfigPath.CityTempSolutionPath, fileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // The download name is state + "设备列表" + the current date as yyyyMMdd + ".xls".
            streamInfo.fileName = state + "设备列表" + DateTime.Now.ToString("yyyyMMdd") + ".xls";
            streamInfo.stream = fs;
            return streamInfo;

        }

        /// <summary>
        /// 导入权限设备
        /// </summary>
        public async Task<string> ImportAccessDevice(int groupID, int userID, Stream file)
        {
            if (groupID == 0 && userID == 0)
                throw new Exception("groupID 和 userID 不能同时为空！");
            if (groupID > 0 && userID > 0)
                throw new Exception("groupID 和 userID 不能同时大于0！");
            var success = true;
            //取excel编码
            var data = FileTool.ReaderFileToDataTable(file);
            var codes = new List<string>();
            var deviceCodeName = "";
            // The first column whose header contains "编码" supplies the codes; other columns are
            // ignored.
            foreach (DataColumn dc in data.Columns)
            {
                if (dc.ColumnName.Contains("编码"))
                {
                    deviceCodeName = dc.ColumnName;
                    break;
                }
            }
            if (deviceCodeName == "")
            {
                throw new Exception("导入文件中不存包含编码的列！");
            }
            foreach (DataRow dr in data.Rows)
            {
                codes.Add(Panda.Common.DBTool.ToString(dr[deviceCodeName].ToString()));
            }
            // Blank codes and exact duplicates are dropped; if nothing remains an exception is
            // thrown.
            codes = codes.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().ToList();
            if (codes == null || codes.Count == 0)
                throw new Exception("未获取到需要同步的设备编码！");
            var sql = AuthoritySql.GetBindDevice(groupID > 0);
            // Codes already bound to the group or user are read so that only new ones are
            // inserted; if all are already bound an exception is thrown.
            var oldDevice = await _dapperService.QueryAsync<string>(sql, new { groupID = groupID, userID = userID });
            var newCodes = codes;
            if (oldDevice.Any())
            {
                newCodes = codes.Except(oldDevice)?.ToList();
            }
            if (newCodes == null || newCodes.Count == 0)
                throw new Exception("您暂无设备需要同步！");
            var values = new List<string>();
            foreach (var devicecode in newCodes)
            {
                // Each row holds the code, with quotes doubled, and the group or user ID; the
                // INSERT names no columns, so the target table must have exactly these two columns
                // in this order.
                values.Add(string.Format("( '{0}', {1})", devicecode.Replace("'", "''"), groupID > 0 ? groupID : userID));
            }
            // Inserts run in batches of 1000 rows, the SQL Server limit for one VALUES list; e.g.
            // 2500 codes give three statements of 1000, 1000 and 500.
            for (var i = 0; i < values.Count; i += 1000)
                await _dapperService.ExecuteAsync("INSERT INTO " + (groupID > 0 ? "[配置_设备分组关系表]" : "配置_设备用户关系表") + "  VALUES " + string.Join(",", values.Skip(i).Take(1000)));
            // The log and the returned message report how many new codes were inserted.
            LogHelper.AddBussinessLog("设备绑定导入", success, $"导入设备{newCodes.Count}条", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            return $"成功导入设备{newCodes.Count}条";

        }
    }
}
