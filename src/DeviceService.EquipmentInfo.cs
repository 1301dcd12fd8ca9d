/*
 * Builds device lists and remote-control permission data by composing SQL text over
 * per-device-type ledger tables and running it through the Dapper service. GetEquipmentInfo either
 * uses the requested device types flat or, with getChild, builds a type tree with
 * GetDeviceRelationship. GetChildDeviceSql then turns each level of that tree into a chain of CTEs
 * hanging off the paged top-level rows, and GetChildData rebuilds the nested models from the
 * combined result. The permission methods read and write the remote-control permission
 * configuration table, keyed by user or role. GetDeviceInfo and GetDevicePicture read one device's
 * ledger row, falling back to a fixed ledger table when the type is empty or unknown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore;

public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
{
    public async Task<PagedList<DeviceListModel>> GetEquipmentInfo(EquipmentInfoSearch search)
    {
        #region 入参验证 
        // The whole sortFields string must equal one of these names, so only a single sort field
        // can be requested; the same list is shown in the error message.
        var sortFields = new string[] { "设备类型", "父设备类型", "分组名称",  "设备名称",  "设备简称",  "编码",  "父设备编码",  "坐标位置",  "录入时间" ,  "设备分类",  "顺序" };
        if (!string.IsNullOrWhiteSpace(search.sortFields) && !sortFields.Contains(search.sortFields))
        {
            throw new Exception("只支持排序字段:" + string.Join(",", sortFields));
        }

        // Direction is checked only when a sort field is given. It is trimmed and lower-cased for
        // the check, but the raw value is what goes into the ORDER BY text.
        if (!string.IsNullOrWhiteSpace(search.sortFields) && !string.IsNullOrWhiteSpace(search.direction) && !new[] { "asc", "desc" }.Contains(search.direction.Trim().ToLower()))
        {
            throw new Exception("只支持排序方向:asc,desc");
        }

        // classField names the column copied into DeviceClass. With the default 设备类型, no extra
        // column is selected, because every SELECT already has that column.
        if (string.IsNullOrWhiteSpace(search.classField))
        {
            search.classField = "设备类型";
        }

        // Only letters, digits and underscore pass, because classField is placed into several
        // SELECT lists as a bare column name; char.IsLetterOrDigit also accepts CJK letters, so
        // Chinese column names pass.
        if (search.classField.Any(ch => !char.IsLetterOrDigit(ch) && ch != '_'))
        {
            throw new Exception("分类字段格式不正确");
        }
        #endregion

        var list = new PagedList<DeviceListModel>();
        List<DeviceRelationship> devices = new List<DeviceRelationship> ();
        // With getChild, deviceTypes is a comma-separated list and each type is expanded into a
        // tree of its descendant types from the full config list; without it, only the types
        // returned by the business service are used.
        if (search.getChild)
        {
            string[] types=search.deviceTypes.Split(",");
            var configs = await GetDeviceTypeConfigList();

            foreach (var type in types)
            {
                // A null parent means a requested type is placed at the top level even when its
                // config names a parent type.
                GetDeviceRelationship(type, null, devices, configs); 
            }
        }
        else
        {
            var configs = await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(search.deviceTypes, "");
            devices.AddRange(configs.Select(w => new DeviceRelationship { DeviceType = w.DeviceType, GroupName = w.GroupName, AccountTableName = w.AccountTableName }));
        }

        // Because validation demands an exact match, this Contains is true only when the sort
        // field is 顺序, which then adds that column to every SELECT.
        bool isSortOrder = !string.IsNullOrWhiteSpace(search.sortFields) && search.sortFields.Contains("顺序");
        // Ordering falls back to 设备名称 with the database's default direction unless both a sort
        // field and a direction are supplied.
        string orderSql = "设备名称";
        if (!string.IsNullOrWhiteSpace(search.sortFields) && !string.IsNullOrWhiteSpace(search.direction))
        {
            orderSql = search.sortFields + " " + search.direction;
        }
        List<string> mainBuild = new List<string>();
        List<string> childBuild = new List<string>();
        List<string> childNames = new();
        string queryWhere = "";
        // One parameter object serves both the count and the data query; the search text and
        // customer name are bound as parameters.
        var queryParam = new { queryInfo = search.queryInfo, customerName = search.customerName };
        foreach (var item in devices)
        {
            // newchild gathers the CTE definitions for this device's subtree so they can be
            // reversed before being appended.
            List<string> newchild = new List<string>();
            if (!string.IsNullOrWhiteSpace(search.queryInfo))
            {
                // queryWhere is rebuilt for each device because the optional 采集编码 column differs
                // between ledger tables; when queryInfo is empty it stays "" for all of them.
                queryWhere = " and ( ";
                queryWhere += " 设备名称 like '%'+@queryInfo+'%' or 设备简称 like '%'+@queryInfo+'%' or 编码 like '%'+@queryInfo+'%'";
                var hasColumn = await _dapperService.ExistColumn(item.AccountTableName ?? "","采集编码");
                if (hasColumn)
                {
                    queryWhere += " or 采集编码 like '%'+@queryInfo+'%'";
                }
                queryWhere += ")";
            }
            string customerWhere = "";
            // The customer filter applies only when a name is given and this ledger table has a
            // 所属客户 column; otherwise this table's rows are not filtered by customer.
            var isCustomer=!string.IsNullOrWhiteSpace(search.customerName);
            if (isCustomer)
            {
                isCustomer = await _dapperService.ExistColumn(item.AccountTableName,"所属客户");
            }
            if (isCustomer)
            {
                customerWhere = " and 所属客户 like '%'+@customerName+'%'";
            }
            // One branch per top-level type, tagging each row with literal type, empty parent
            // type, group and table name so rows from different tables can be unioned; every
            // branch must list the same columns in the same order.
            mainBuild.Add(@"select '" + item.DeviceType + "' as 设备类型,'' as 父设备类型,'" + item.GroupName + "' as 分组名称,'" + item.AccountTableName + @"' as 台账表名,
                                 设备名称,设备简称,编码,父设备编码,坐标位置,录入时间,设备分类 " + (isSortOrder ? ",顺序" : "") + @" 
                                 " + (!string.IsNullOrWhiteSpace(search.classField) && search.classField != "设备类型" ? "," + search.classField + "" : "") + @"
                                 from " + item.AccountTableName + " where isnull(是否删除,0)=0" + queryWhere + customerWhere);

            // Child CTEs join onto the CTE called main, which later holds the paged top-level
            // rows. Example: the first device starts at level 1; if it produced 3 CTEs, the next
            // starts at level 4.
            GetChildDeviceSql("main", childBuild.Count + 1, item, item.Childs, newchild, childNames, isSortOrder, search.classField);
            // A CTE is appended only after its descendants, so reversing puts each CTE ahead of
            // the deeper ones that refer to it, as a WITH list requires.
            newchild.Reverse();
            childBuild.AddRange(newchild);
        }

        string authSql = "";
        // The permission join is added only for a positive userID with userAccess set; an empty
        // permission query leaves the rows unrestricted.
        if (search.userID > 0 && search.userAccess)
        {
            var tempSql=await _businessService.GetPermissionSql(search.userID, "", 0);
            if (!string.IsNullOrWhiteSpace(tempSql))
            {
                // The inner join keeps only rows whose 编码 appears as 设备编码 in the permission query.
                authSql = @"inner join (" + tempSql + ")u on rd.编码 = u.设备编码";
            }
        }
        var union = string.Join(" union all ", mainBuild);
        // Joining SCADA_Station on the code drops ledger rows that have no station and supplies
        // the GUID, station ID and address scheme ID.
        string sql = @"select rd.设备类型,rd.父设备类型,rd.分组名称,rd.台账表名,rd.设备名称,rd.设备简称,rd.编码,rd.父设备编码,rd.坐标位置,rd.录入时间,rd.设备分类 " + (isSortOrder ? ",顺序" : "") + @"
                            " + (!string.IsNullOrWhiteSpace(search.classField) && search.classField != "设备类型" ? "," + search.classField + "" : "") + @"
                            ,sta.GUID,sta.ID stationID,sta.AddrSchemeID PointAddressID 
                            from (" + union + @") rd 
                            "+ authSql + @"
                            inner join SCADA_Station sta on rd.编码=sta.CODE";
        // The count covers top-level rows only, so TotalCount and paging count parent devices, not
        // the children added below.
        var count=await _dapperService.QueryCountAsync(sql, queryParam);

        list.TotalCount = count;
        list.PageIndex = search.pageIndex;
        list.PageSize = search.pageSize;

        // Paging is applied before children are added; with children, this paged query becomes the
        // main CTE, so only descendants of devices on this page are fetched.
        var finalSql = _dapperService.GetPageSql(sql, orderSql, search.pageIndex, search.pageSize);
        if (childBuild.Any())
        {
            var subSql = string.Join(",",childBuild);
            StringBuilder sbChildUnion =new StringBuilder();
            // The outer union starts with the paged main rows and then adds each recorded child
            // CTE; all branches keep the same column order for union all.
            sbChildUnion.AppendLine(@"select 设备类型,父设备类型,分组名称,台账表名,设备名称,设备简称,编码,父设备编码,坐标位置,录入时间,设备分类"
             + (isSortOrder ?", 顺序" : "") + (!string.IsNullOrWhiteSpace(search.classField) && search.classField != "设备类型" ? "," + search.classField + "" : "") + @" from main m");

            foreach (var item in childNames)
            {
                sbChildUnion.AppendLine(" union all ");
                sbChildUnion.AppendLine(@"select 设备类型,父设备类型,分组名称,台账表名,设备名称,设备简称,编码,父设备编码,坐标位置,录入时间,设备分类 "
                    + (isSortOrder ? ", 顺序" : "") +(!string.IsNullOrWhiteSpace(search.classField) && search.classField != "设备类型" ? "," + search.classField + "" : "")+ "  from "+item+" m");

            }
            // The final ORDER BY runs over parents and children together; the tree is rebuilt in
            // memory afterwards, so it only affects sibling order.
            sql = @"with main as (
                           "+finalSql+@"
                         ),
                         "+subSql+@"
                         select rd.设备类型,rd.父设备类型,rd.分组名称,rd.台账表名,rd.设备名称,rd.设备简称,rd.编码,rd.父设备编码,rd.坐标位置,rd.录入时间,rd.设备分类
                            "+ (!string.IsNullOrWhiteSpace(search.classField) && search.classField != "设备类型" ? "," + search.classField + "" : "") + " " + (isSortOrder ? ",rd.顺序" : "") + @"
                            ,sta.GUID,sta.ID stationID,sta.AddrSchemeID PointAddressID
                         from (
                           "+ sbChildUnion.ToString()+@"
                         )rd
                         inner join SCADA_Station sta on rd.编码 = sta.Code
                         order by "+ orderSql;

        }
        else
        {
            sql = finalSql;
        }
        // The same row sequence is scanned again for every node by GetChildData.
        var dt = (await _dapperService.QueryAsync(sql, queryParam)).AsEnumerable();
        // 递归 父设备类型 为空的设备
        if (search.getChild)
        {
            // Roots are rows with an empty 父设备类型, which only the main branches produce; child
            // branches carry the parent's type as a literal.
            var selfList = dt.Where(w => w["父设备类型"].ToString() == "");
            list.list = GetChildData(selfList, dt,search.classField);
        }
        else
        {
            foreach (var row in dt) 
            {
                var model= new DeviceListModel();
                model.Code=row["编码"].ToString();
                model.DeviceGroup=row["分组名称"].ToString();
                model.PointAddressID= DBTool.ToInt(row["PointAddressID"]);
                model.ShortName=row["设备简称"].ToString();
                model.DeviceName=row["设备名称"].ToString();
                model.StationID=row["stationID"].ToString();
                model.DeviceType=row["设备类型"].ToString();
                // With the default classField this reads the 设备类型 column, so DeviceClass equals
                // DeviceType.
                model.DeviceClass=row[search.classField].ToString();
                model.FatherCode=row["父设备编码"].ToString();
                model.EntryTime=row["录入时间"].ToString();
                list.list.Add(model);
            }
        }
		return list;
    }

    /// <summary>
    /// 获取设备和子设备的关系
    /// </summary>
    private void GetDeviceRelationship(string deviceType, DeviceRelationship pd, List<DeviceRelationship> devices, List<IotDeviceTypeConfig> configs)
    {
        // A type missing from the config list is skipped without error.
        var device = configs.FirstOrDefault(w => w.DeviceType == deviceType);
        if (device != null)
        {
            var childs = devices.Where(w => w.PDeviceType == device.DeviceType).ToList();

            var dr = new DeviceRelationship
            {
                AccountTableName = device.AccountTableName,
                DeviceType = device.DeviceType,
                PDeviceType = device.ParentDeviceType ,
                GroupName = device.GroupName,
                Childs = childs
            };
            // A type without a parent type always becomes a root; one with a parent is attached to
            // pd while recursing, or becomes a root when requested directly.
            if (string.IsNullOrWhiteSpace(device.ParentDeviceType))
            {
                devices.Add(dr);
            }
            else
            {
                if (pd != null)
                {
                    pd.Childs.Add(dr);
                }
                else
                {
                    devices.Add(dr);
                }
            }

            devices.RemoveAll(w => w.PDeviceType == device.DeviceType);
            // Depth-first over every config whose parent is this type, passing dr so descendants
            // attach under it.
            foreach (var child in configs.Where(w => w.ParentDeviceType == device.DeviceType))
            {
                GetDeviceRelationship(child.DeviceType, dr, devices, configs);
            }
        }
    }

    /// <summary>
    /// 递归灌装子设备
    /// </summary>
    private void GetChildDeviceSql(string mainName, int level, DeviceRelationship main, List<DeviceRelationship> childs, List<string> childBuild, List<string> childNames, bool isOrder = false, string extraField = "")
    {
        // built holds one SELECT per child type; together they form a single CTE for this level.
        var built = new List<string>();
        // Each call gets one CTE, named "childs" plus the level and the number of CTEs already
        // named. For example, level 1 may be childs1_0 and its sub-level childs2_0.
        var currentName="childs" + level + "_" + childNames.Count;
        foreach (var item in childs)
        {
            // Each child row carries its parent's type as 父设备类型, so GetChildData never treats it
            // as a root.
            built.Add(@"select '" + item.DeviceType + "' as 设备类型,'" + main.DeviceType + "' as 父设备类型,'" + item.GroupName + @"' as 分组名称,
                                '" + item.AccountTableName + "' as 台账表名,设备名称,设备简称,编码,父设备编码,坐标位置,录入时间,设备分类 " + (isOrder ? ",顺序" : "") + @"
                                " + (!string.IsNullOrWhiteSpace(extraField) && extraField != "设备类型" ? "," + extraField + "" : "") + @"
                                from " + item.AccountTableName + "  where isnull(是否删除,0)=0");
            // The recursion passes currentName so the next level joins onto this level's CTE.
            GetChildDeviceSql(currentName, level + 1, item, item.Childs, childBuild, childNames, isOrder, extraField);
        }

        if (built.Any())
        {
            // Plain union between child tables removes duplicate rows across them.
            var union=string.Join(" union ", built);
            // Joining on m.编码 = c.父设备编码 keeps only rows whose parent is in the previous level, so
            // each level is limited to descendants of the paged top-level devices.
            childBuild.Add(currentName+@" as
                                 (
                                   select c.设备类型,c.父设备类型,c.分组名称,c.台账表名,c.设备名称,c.设备简称,c.编码,c.父设备编码,c.坐标位置,c.录入时间,c.设备分类 " + (isOrder ? ",c.顺序" : "")  + (!string.IsNullOrWhiteSpace(extraField) && extraField != "设备类型" ? ",c." + extraField : "") +@"
                                   from "+mainName+@" m
                                   inner join (
                                     "+union+@"
                                   ) c on m.编码 = c.父设备编码
                                 )");
            // Only emitted CTEs are recorded, so leaf types add nothing and the outer union reads
            // just these names.
            childNames.Add(currentName);
        }
    }

    /// <summary>
    /// 从递归的数据集合数据集合转换
    /// </summary>
    private List<DeviceListModel> GetChildData(IEnumerable<DataRow> mainData,IEnumerable<DataRow> data,string classField= "设备类型")
    {
        // Children of a row are all rows anywhere in data whose 父设备编码 equals its 编码, found by
        // recursing on that subset; each call scans the whole data set.
        var result = new List<DeviceListModel>();
        foreach (var row in mainData) 
        {
            var model= new DeviceListModel();
            model.Code=row["编码"].ToString();
            model.DeviceGroup=row["分组名称"].ToString();
            model.PointAddressID= DBTool.ToInt(row["PointAddressID"]);
            model.ShortName=row["设备简称"].ToString();
            model.DeviceName=row["设备名称"].ToString();
            model.StationID=row["stationID"].ToString();
            model.DeviceType=row["设备类型"].ToString();
            model.FatherCode=row["父设备编码"].ToString();
            model.EntryTime=row["录入时间"].ToString();
            model.DeviceClass=row[classField].ToString();
            var childs = data.Where(w => w["父设备编码"].ToString()==model.Code);
            // Nested levels always read DeviceClass from 设备类型; only the roots use the requested
            // classField.
            model.children=GetChildData(childs, data,"设备类型");
            result.Add(model);
        }
        return result;
    }

    /// <summary>
    /// 设备遥控权限设备列表
    /// </summary>
    public async Task<PagedList<DeviceCheckedModel>> GetDeviceCheckedList(DeviceCheckedSearch search)
    {
        var whereSql = "";
        // IsUser decides which of UserId or RoleId is required and which configuration column is
        // filtered on.
        if(search.IsUser)
        {
            if (!search.UserId.HasValue)
            {
                throw new Exception("用户不能为空");
            }
        }
        else
        {
            if (!search.RoleId.HasValue)
            {
                throw new Exception("角色不能为空");
            }
        }

        if (search.IsUser)
        {
            whereSql +=" and conf.控制人员="+ search.UserId.Value;

        }
        else
        {
            whereSql +=" and conf.控制角色 ="+ search.RoleId.Value;
        }
        
        // The device permission restriction is independent of IsUser: it applies whenever a
        // positive UserId is present and userAccess is set.
        if (search.UserId.HasValue && search.UserId.Value > 0 && search.userAccess)
        {
            var tempSql = await _businessService.GetPermissionSql(search.UserId.Value, "", 0);
            if (!string.IsNullOrWhiteSpace(tempSql))
            {
                whereSql +=" and conf.设备编码 in ("+tempSql+")";
            }
        }

        var configs = await GetDeviceTypeConfigList();
        if(configs == null)
        {
            throw new Exception("请输入正确的DeviceType!");
        }
        List<string> child = new List<string>();
        foreach(var config in configs)
        {
            // One branch per configured type; 设备简称 is shown when non-empty, otherwise 设备名称.
            child.Add(@"SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,父设备编码 FROM "+ config.AccountTableName + " WHERE 是否删除=0");
        }
        
        // The same union is read twice, as devices and as their parents, so a device named C under
        // parent P shows as "P_C", and one without a parent shows just "C"; distinct collapses
        // repeated permission rows per device.
        var sql = @"select distinct 设备编码 as DeviceCode,sta.DeviceName,开启身份验证 as IsAuth 
                           from [dbo].[SCADA_远程控制_控制权限配置表] conf
                           inner join (
                           select nowSta.编码, ISNULL(psta.设备名称+'_','')+ nowSta.设备名称 as DeviceName
                           from (" + string.Join(" UNION ",child) + @") nowSta
                           left join (" + string.Join(" UNION ", child) + @") psta on nowSta.父设备编码 = psta.编码) sta on conf.设备编码 = sta.编码
                           where 1=1 "+ whereSql;
        // Results are paged and ordered by DeviceCode.
        return await _dapperService.QueryPageAsync<DeviceCheckedModel>(sql,"DeviceCode",search.PageIndex,search.PageSize);
    }

    /// <summary>
    /// 创建人员或角色默认设备权限配置
    /// </summary>
    public async Task SaveControlRole(ControlRole control)
	{
        #region 入参验证
        // At least one of UserId or RoleId is required; when both are set, UserId decides which
        // rows are deleted.
        if (!control.UserId.HasValue)
        {
            if (!control.RoleId.HasValue)
            {
                throw new Exception("人员或角色不能同时为空");
            }
        }
        // Rows for every submitted device code are deleted for this user or role whatever its
        // OptionType, and only 新增 entries are inserted again, so other entries end up with no
        // configuration.
        var deleteCodes = control.Controls.Select(w => w.StaCode);

        if (control.UserId.HasValue)
        {
            await _controlConfig.DeleteAsync(w => w.Controller == control.UserId.Value &&  deleteCodes.Contains( w.DeviceCode));
        }
        else
        {
            await _controlConfig.DeleteAsync(w => w.ControlRole == control.RoleId.Value && deleteCodes.Contains(w.DeviceCode));
        }
        #endregion
        // Example: UserId 5 gives CZ_ROLE_U_5; with no UserId and RoleId 3 it gives CZ_ROLE_G_3.
        var code = "CZ_ROLE_" + (control.UserId.HasValue ? "U_" + control.UserId.Value : "G_" + control.RoleId.Value);
        // Fetches the writable (是否写入 = 1), non-deleted point entries of each station's address
        // scheme; Dapper expands the @Codes array into an IN list.
        var sql = @"select sta.Code as DeviceCode,[entry].Id as PointAddressId 
                               from SCADA_Station sta
                               inner join PointAddressEntry [entry] on sta.AddrSchemeID = [entry].版本Id
                               where 是否写入 = 1 and isnull([entry].是否删除,0)=0
                               and sta.Code in @Codes ";
        var datapoints = await _dapperService.QueryAsync<DeivceAddressModel>(sql,new { Codes = control.Controls.Select(w => w.StaCode).ToArray() });
        // GroupJoin with DefaultIfEmpty acts as a left join: station S1 with points 10 and 11
        // under user 5 yields CZ_ROLE_U_5_S1_10 and CZ_ROLE_U_5_S1_11, while a station with no
        // writable point gets one row, CZ_ROLE_U_5_S1, with PointAddressId "0".
        var inserts = control.Controls.Where(w => w.OptionType == "新增").GroupJoin(datapoints, con => con.StaCode, addr => addr.DeviceCode, (con, DevicePointInfo) => new {con,DevicePointInfo })
            .SelectMany(a => a.DevicePointInfo.DefaultIfEmpty(), (a, addr) => new
            {
                a.con,
                devicePoint = addr

            }).Select(w => new ControlPermissionConfig
            {
                Code = w.devicePoint == null ? code + "_" + w.con.StaCode : code + "_" + w.con.StaCode + "_" + w.devicePoint.PointAddressId,
                Mark = control.Mark,
                DeviceCode = w.con.StaCode,
                Controller = control.UserId,
                ControlRole = control.RoleId,
                Password = "",
                IsAuth = w.con.HasLoginValidate ? 1 : 0,
                IsEnable = w.con.InUse ? 1 : 0,
                PointAddressId = w.devicePoint == null ? "0" : w.devicePoint.PointAddressId,
                Creator = control.UserName,
                CDate = DateTime.Now,
                Modifier = control.UserName,
                ChangeTime = DateTime.Now,
            }).ToList(); 
        await _controlConfig.InsertRangeAsync(inserts);
	}

    /// <summary>
    /// 获取人员所有设备总数和需要控制授权的设备总数
    /// </summary>
    public async Task<AuthTotal> GetDeviceAuthTotal(bool IsUser, int UserId)
    {
        var whereSql = "";
        // User mode filters on the controller column; role mode gathers the 机构Id values of the
        // user's 类型=2 groups visible as 'city' and filters on that set.
        if (IsUser)
        {
            whereSql += " and conf.控制人员=" + UserId;
        }
        else
        {
            var sqlCity = "select g.机构Id from FLow_User_Role r\n" +
                                 "                                   inner join FLow_Groups g on r.机构Id = g.机构Id\n" +
                                 "                                   where r.用户Id=@userId and 类型=2 and VISIBLE='city'";
            var cityArray = await _dapperService.QueryAsync<string>(sqlCity, new { userId = UserId });
            // In role mode a user with no such group is rejected instead of getting zero totals.
            if (!cityArray.Any())
            {
                throw new Exception("当前用户不存在角色");
            }
            whereSql = $" and conf.控制角色 in ({string.Join(",", cityArray)})";
        }

        var auth = new AuthTotal();
        // Grouping on 开启身份验证 returns one count per flag value.
        var sql = @"select 开启身份验证 as IsAuth,count(1) _count  
                            from [dbo].[SCADA_远程控制_控制权限配置表] 
                            conf where 1=1"+ whereSql + " group by 开启身份验证";
        var dt= await _dapperService.QueryAsync(sql);
        // Total sums every group; NeedAuthTotal takes the group whose flag is 1 and keeps its
        // default when there is none. Example: flag 0 with 4 rows and flag 1 with 2 rows give
        // Total 6 and NeedAuthTotal 2.
        auth.Total = dt.AsEnumerable().Sum(w=>Convert.ToInt32(w["_count"]));
        var item=dt.AsEnumerable().FirstOrDefault(w=>DBTool.ToInt(w["IsAuth"])==1);
        if(item!=null)
            auth.NeedAuthTotal=DBTool.ToInt(item["_count"]);
        return auth;
    }

    /// <summary>
    /// 设备信息
    /// </summary>
    public async Task<DeviceInfoModel> GetDeviceInfo(string deviceCode, string deviceType)
    {
        // This ledger table is used when deviceType is empty or has no matching config.
        var tableName = "设备_台账_二供泵房";
        if (!string.IsNullOrEmpty(deviceType))
        {
            var configs = await GetDeviceTypeConfigList();
            var config= configs.Where(w => w.DeviceType == deviceType).FirstOrDefault();
            if(config != null)
            {
                tableName= config.AccountTableName;
            }
        }
        var sql = @" select CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS DeviceName,设备分类 as DeviceType,厂家 as Supplier,
                           地址方案版本 as Version,水箱个数 as TankNum,详细地址 as Address,风貌图 as PicImage
                           from " + tableName + " where 编码=@deviceCode and isnull(是否删除,0)=0 ";
        // Returns null when no non-deleted row has this code.
        var info = await _dapperService.QueryFirstOrDefaultAsync<DeviceInfoModel>(sql, new { deviceCode = deviceCode });
        if (info != null && !string.IsNullOrWhiteSpace(info.PicImage))
        {
            // 风貌图 may hold a comma-separated list; only the first entry is kept, so "a.jpg,b.jpg"
            // becomes "a.jpg".
            info.PicImage = info.PicImage.Contains(',') ? info.PicImage.Split(',')[0] : info.PicImage;
        }
        return info;
    }

    /// <summary>
    /// 获取设备图片
    /// </summary>
    public async Task<List<string>> GetDevicePicture(string deviceCode, string deviceType)
    {
        var result = new List<string>();
        var tableName = "设备_台账_二供泵房";
        if (!string.IsNullOrEmpty(deviceType))
        {
            var configs = await GetDeviceTypeConfigList();
            var config = configs.Where(w => w.DeviceType == deviceType).FirstOrDefault();
            if (config != null)
            {
                tableName = config.AccountTableName;
            }
        }
        var sql = @"select 风貌图 as PicImage from " + tableName + " where 编码=@deviceCode and isnull(是否删除,0)=0 ";
        var pics = await _dapperService.QueryFirstOrDefaultAsync<string>(sql, new { deviceCode = deviceCode });
        // An empty list is returned when there is no row or no picture; otherwise every
        // comma-separated entry is returned in stored order.
        if (!string.IsNullOrEmpty(pics))
        {
            result = pics.Split(',').ToList();
        }
        return result;
    }
}
