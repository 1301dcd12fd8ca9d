/*
 * Builds SQL text for user, group and device authorization screens and returns it as strings for
 * other code to run. Every method is static, and the only shared piece is ToSqlLiteral, which
 * quotes values that are spliced directly into the text. A device is reached by two routes: direct
 * rows in relation tables, and device-type grants in 配置_设备类型权限关系表 matched through 配置_物联设备类型配置表 and
 * SCADA_Station. Most queries UNION both routes. The caller must bind placeholders such as
 * @userID, @groupID, @deviceCode and @loginUserId, and queries that end in a WHERE clause expect
 * extra "and ..." conditions to be appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Panda.Monitor.ApplicationCore
{
    public class AuthoritySql
    {
        /// <summary>
        /// 账户列表
        /// </summary>
        /// <returns></returns>
        public static string UserGroupSql(string selectStr = "")
        {
            // The FROM list uses implicit inner joins, so a user appears once per group membership
            // of any 类型 and users with no role row are left out; selectStr lands between t3.机构ID
            // and a comma, so a non-empty value must itself start with a comma, e.g. ", t1.X".
            var sql = $@"select t1.用户ID OID, t1.名称 as FullName, t1.EMAIL, t1.wxid, t1.ddid, 
                              t1.mark, t1.UserImge , t1.phone , t1.state, t3.机构ID {selectStr},
                              t3.名称, t3.编码, t3.类型, t1.工号 LoginName from FLOW_USERS t1, FLOW_USER_ROLE t2, FLOW_GROUPS t3
                              where t1.用户ID = t2.用户ID and t2.机构ID = t3.机构ID  ";
            return sql;
        }

        /// <summary>
        /// 获取所有部门
        /// </summary>
        /// <returns></returns>
        public static string Get_AllGroupList()
        {
            // The derived table counts role rows per 机构ID, keeping only rows whose user still
            // exists in flow_users; because it is left joined, a 类型 = 1 group with no members gets
            // NULL rather than 0 in 个数.
            var sql = $@"select t.机构ID,名称,编码,级别,visible,个数,描述 from flow_groups t 
                            left join 
                               (select 机构ID,count(*) 个数 from 
                                    (select t2.* from flow_users t1,flow_user_role t2 where  t1.用户ID = t2.用户ID)t  
                               group by 机构ID) t2 on t.机构ID = t2.机构ID 
                          where 类型 = 1
                          order by 级别,t.机构ID,indexorder desc, 编码";
            return  sql;
        }

        /// <summary>
        /// 获取部门数据  带用户数据 
        /// </summary>
        /// <returns></returns>
        public static string Get_UsersByGroup()
        {
            // Left joins keep every group even without members (UserId is then NULL), and the dept
            // subquery adds each member's 类型 = 1 group, so a member of two such groups produces
            // two rows; the trailing where 1=1 lets callers append "and ..." filters.
            var sql = @"select g.机构ID GroupId, g.编码 Code,g.级别 Level,g.类型 Type,g.描述 Description,g.备注 Remark,g.名称 Name,
                                    rate.用户ID UserId, u.名称 UserName, dept.部门ID DeptID, dept.部门名称 DeptName from FLOW_GROUPS g
                                    left join  FLOW_USER_ROLE rate on rate.机构ID=g.机构ID
                                    left join FLOW_USERS u on u.用户ID = rate.用户ID
                                    left join (
                                    select tr.机构ID 部门ID, tr.名称 部门名称, tre.用户ID from FLOW_GROUPS tr 
                                    left join FLOW_USER_ROLE tre on tr.机构ID = tre.机构ID
                                    where tr.类型 = 1
                                    ) dept on u.用户ID = dept.用户ID
                                    where  1=1 ";
            return sql;
        }

        /// <summary>
        /// 获取所有的设备分组
        /// </summary>
        /// <returns></returns>
        public static string Get_GroupInfo()
        {
            // Only groups with 类型 = 3 and VISIBLE equal to 'all' are returned, with columns
            // aliased to English names.
            var sql = @"select 名称 Name, 备注 Comment, 描述 Description ,类型 Type, 级别 Level, 编码 Code, 机构ID GroupID 
                            from FLOW_GROUPS
                            where 类型 = 3 and VISIBLE = 'all' ";
            return sql;
        }

        /// <summary>
        /// Returns the IDs of rows in accountTableName whose comma-separated 所属站点 list names a
        /// group the user belongs to, plus every row whose 所属站点 is NULL or empty regardless of
        /// user.
        /// </summary>
        public static string Get_UserStation(int userID, string accountTableName)
        {
            // The list is split by pairing rows with numbers from master..spt_values where type =
            // 'p': a number marks the start of an element when the character at that position in
            // ','+所属站点 is a comma, and the element runs up to the next comma, found by CHARINDEX
            // after ',' is appended so the final element has a terminator. For "A,B" at number 1,
            // ",A,B" has a comma at position 1 and CHARINDEX(',', "A,B,", 1) is 2, giving
            // SUBSTRING("A,B", 1, 1) = "A".
            var sql = $@"  SELECT distinct account.ID
                                FROM FLow_User_Role r 
								INNER JOIN FLOW_GROUPS g
								on r.机构ID = g.机构ID
								RIGHT JOIN {accountTableName} account 
								on g.名称 in  ( SELECT SUBSTRING(所属站点,number,CHARINDEX(',',所属站点+',',number) -number) FROM {accountTableName},master..spt_values
											WHERE number >=1 AND number < len(所属站点)
											AND type='p'
											AND SUBSTRING(','+所属站点,number,1)=',' and ID = account.ID) 
								where R.用户ID = {userID} OR ISNUll(account.所属站点,'') = ''  ";
            return sql;
        }

        public static string GetGroupInfo(int loginUserId, bool userAccess)
        {
            var join = "";
            if (userAccess && loginUserId > 0)
            {
                join = " inner join flow_user_role r on g.机构ID = r.机构ID and r.用户ID = @loginUserId";
            }
            // DeviceNum counts the UNION of devices bound directly in 配置_设备分组关系表 and devices whose
            // type is granted to the group and not flagged in 是否删除, so a device reached both ways
            // counts once; UserNum counts role rows for the group.
            var sql = $@"select 名称 Name, 描述 Description, g.机构ID GroupID, g.机构ID GroupKey, '分组' GroupType
	                    , (select count(0) from FLOW_USER_ROLE u where g.机构ID = u.机构ID) UserNum
	                    , (
                        select count(设备编码)	from (
		                    select 设备编码 from 配置_设备分组关系表 d  where d.机构ID =  g.机构ID
			                union 		
	                         (select code 设备编码 from 配置_物联设备类型配置表 config 
                            inner join SCADA_Station sta on config.id = sta.LedgerID 
						        inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
						        where isnull(是否删除,0)=0  and auth.机构ID = g.机构ID) 
                    )k) DeviceNum
                    from FLOW_GROUPS g
                    {join}
                    where 类型 = 3 and VISIBLE = 'all'";
            return sql;
        }

        public static string GetUserGroupInfo()
        {
            // Produces one pseudo-group row for the user in @userID, with GroupKey set to the user
            // ID and DeviceNum built as in GetGroupInfo but from 配置_设备用户关系表 and user-level type
            // grants.
            var sql = $@"select 名称 Name, '用户直接授权的设备' Description, 用户ID GroupKey, '用户' GroupType, 
                    (
                        select count(设备编码)	from (
		                    select 设备编码 from 配置_设备用户关系表 d  where d.用户ID = u.用户ID
			                union 		
	                         (select code 设备编码 from 配置_物联设备类型配置表 config 
                            inner join SCADA_Station sta on config.id = sta.LedgerID 
						        inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
						        where isnull(是否删除,0)=0  and auth.用户ID = u.用户ID) )k
                    ) DeviceNum
                    from FLOW_USERS u
                    where 用户ID = @userID";
            return sql;
        }

        public static string GetDeviceGroupInfo()
        {
            // One row for station @deviceCode whose UserNum is the distinct users from direct
            // bindings plus users granted the device's type; COUNT(用户ID) ignores NULL, so grant
            // rows without a 用户ID add nothing.
            var sql = @"select Name, '设备直接关联的用户' Description, CODE GroupKey, '设备' GroupType,
                     (select count(用户ID) from (
		                    select 用户ID from 配置_设备用户关系表 d  where d.设备编码 = @deviceCode
			                union 		
	                         (select 用户ID from 配置_物联设备类型配置表 config 
                            inner join SCADA_Station sta on config.id = sta.LedgerID 
						        inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
						        where isnull(是否删除,0)=0  and sta.CODE = @deviceCode) )k
                    ) UserNum 
                    from SCADA_Station s
                    where CODE = @deviceCode";
            return sql;
        }

        public static string GetGroupUsersInfoByDevice()
        {
            // Users linked to @deviceCode directly or by a type grant, each paired with their 类型 =
            // 1 groups; the not-null check on d.机构ID drops users with no such group, and a user in
            // several gets one row per group.
            var sql = $@"select u.用户ID UserId, u.名称 UserName, d.机构ID DeptID, d.名称 DeptName
                    from 配置_设备用户关系表 r
                    left join FLOW_USERS u on r.用户ID = u.用户ID
                    left join FLOW_USER_ROLE rd on u.用户ID = rd.用户ID
                    left join FLOW_GROUPS d on rd.机构ID = d.机构ID and d.类型 = 1
                    where r.设备编码 = @deviceCode and d.机构ID is not null
                union
                    select u.用户ID UserId, u.名称 UserName, d.机构ID DeptID, d.名称 DeptName from 配置_物联设备类型配置表 config 
                    inner join SCADA_Station sta on config.id = sta.LedgerID 
                    inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
                    inner join FLOW_USERS u on auth.用户ID = u.用户ID
                    inner join FLOW_USER_ROLE rd on u.用户ID = rd.用户ID
                    inner join FLOW_GROUPS d on rd.机构ID = d.机构ID and d.类型 = 1
                    where  sta.code = @deviceCode and d.机构ID is not null
                    ";
            return sql;
        }

        public static string GetGroupUsersInfo()
        {
            // Members of @groupID, repeated once per 类型 = 1 group they belong to; FLOW_USER_ROLE
            // is joined twice, as r for the requested group and as rd for the 类型 = 1 lookup.
            var sql = $@"select u.用户ID UserId, u.名称 UserName, d.机构ID DeptID, d.名称 DeptName
                    from FLOW_USER_ROLE r
                    left join FLOW_USERS u on r.用户ID = u.用户ID
                    left join FLOW_USER_ROLE rd on u.用户ID = rd.用户ID
                    left join FLOW_GROUPS d on d.类型 = 1 and d.机构ID = rd.机构ID
                    where r.机构ID = @groupID and d.机构ID is not null";
            return sql;
        }

        /// <summary>
        /// tableSql holds SELECT statements that are joined with UNION and used twice, as acc for
        /// the devices and as p to find each device's parent by 父设备编码, so each must return 编码,
        /// 设备名称, 设备简称 and 父设备编码; an empty list would leave the FROM clause as empty parentheses.
        /// </summary>
        public static string GetGroupDevicesByUserID(List<string> tableSql)
        {
           var sql = $@"SELECT s.CODE, acc.设备名称 Name, acc.设备简称 ShortName, l.设备类型 Type, p.编码 PCode, p.设备名称 PName, p.设备简称 PShortName, case when 用户ID is not null then 1 else 0 end as Checked
                    , case when o.NODEVALUE is null then 999999 else o.NODEVALUE end as I                    
                    FROM ({string.Join(" UNION ", tableSql)}) acc JOIN SCADA_Station s ON acc.编码 = s.CODE
                    LEFT JOIN 配置_设备用户关系表 r on r.设备编码 = s.CODE and 用户ID = @userID
                    LEFT JOIN 配置_物联设备类型配置表 l on s.LedgerID = l.ID
                    LEFT JOIN ({string.Join(" UNION ", tableSql)}) p on acc.父设备编码 = p.编码
                    LEFT JOIN SYSDATADICTIONARY o on o.NODENAME = l.设备类型 and o.PARENTID  = (SELECT NODEID FROM SYSDATADICTIONARY WHERE NODENAME = '设备类型排序' ) 
                    WHERE s.CODE is not null and s.是否删除 = 0 ";
            return sql;
        }

        public static string GetAllDevices(List<string> tableSql)
        {
            // Same shape as GetGroupDevicesByUserID but without any relation table, so Checked is
            // always 0.
            var sql = $@"SELECT s.CODE, acc.设备名称 Name, acc.设备简称 ShortName, l.设备类型 Type, p.编码 PCode, p.设备名称 PName, p.设备简称 PShortName, 0 as Checked
                    , case when o.NODEVALUE is null then 999999 else o.NODEVALUE end as I                    
                    FROM ({string.Join(" UNION ", tableSql)}) acc JOIN SCADA_Station s ON acc.编码 = s.CODE
                    LEFT JOIN 配置_物联设备类型配置表 l on s.LedgerID = l.ID
                    LEFT JOIN ({string.Join(" UNION ", tableSql)}) p on acc.父设备编码 = p.编码
                    LEFT JOIN SYSDATADICTIONARY o on o.NODENAME = l.设备类型 and o.PARENTID  = (SELECT NODEID FROM SYSDATADICTIONARY WHERE NODENAME = '设备类型排序' ) 
                    WHERE s.CODE is not null and s.是否删除 = 0";
            return sql;
        }

        public static string GetExportDeviceSql(bool IsGroup, List<string> tableSql)
        {
            // IsGroup selects which relation table and grant column feed the joined set r.
            if (IsGroup)
            {
                // Direct group bindings are UNIONed with group type grants before joining, so a
                // device appears once per group it reaches, with 分组名称 from FLOW_GROUPS, and once
                // with a NULL group when it reaches none.
                var sql = $@"SELECT l.设备类型 设备类型, s.CODE 设备编码, acc.设备名称, acc.设备简称 , g.名称 分组名称
		            FROM ({string.Join(" UNION ", tableSql)}) acc JOIN SCADA_Station s ON acc.编码 = s.CODE
		            LEFT JOIN 
                        (SELECT 机构ID, 设备编码 FROM 配置_设备分组关系表 
			                union 		
	                     SELECT 机构ID, code 设备编码 FROM 配置_物联设备类型配置表 config 
                         inner join SCADA_Station sta on config.id = sta.LedgerID 
						     inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
                          WHERE 机构ID is not null
						 ) r on r.设备编码 = s.CODE
		            LEFT JOIN FLOW_GROUPS g on g.机构ID = r.机构ID
		            LEFT JOIN 配置_物联设备类型配置表 l on s.LedgerID = l.ID
		            WHERE s.CODE is not null  ";
                return sql;
            }
            else
            {
                // Uses user bindings and user-level type grants in place of the group ones.
                var sql = $@"SELECT l.设备类型 设备类型, s.CODE 设备编码, acc.设备名称, acc.设备简称 
		            FROM ({string.Join(" UNION ", tableSql)}) acc JOIN SCADA_Station s ON acc.编码 = s.CODE
		            LEFT JOIN 
                        (SELECT 用户ID, 设备编码 FROM 配置_设备用户关系表 
			                union 		
	                     SELECT 用户ID, code 设备编码 FROM 配置_物联设备类型配置表 config 
                         inner join SCADA_Station sta on config.id = sta.LedgerID 
						     inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
                         WHERE 用户ID is not null
						 ) r on r.设备编码 = s.CODE
		            LEFT JOIN 配置_物联设备类型配置表 l on s.LedgerID = l.ID
		            WHERE s.CODE is not null  ";
                return sql;
            }
        }
        public static string GetBindDevice(bool IsGroup)
        {
            if (IsGroup)
            {
                var sql = $@" SELECT 设备编码 from 配置_设备分组关系表 where 机构ID = @groupID
                            union
                         select code 设备编码 from 配置_物联设备类型配置表 config 
                         inner join SCADA_Station sta on config.id = sta.LedgerID 
						     inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
                          where 机构ID = @groupID";
                return sql;
            }
            else
            {
                var sql = $@"SELECT 设备编码 from 配置_设备用户关系表 where 用户ID = @userID 
                            union
                         select code 设备编码 from 配置_物联设备类型配置表 config 
                         inner join SCADA_Station sta on config.id = sta.LedgerID 
						     inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
                          where 用户ID = @userID ";
                return sql;
            }
        }
        /// <summary>
        /// Removes every type grant of the group or user; direct rows in 配置_设备分组关系表 and 配置_设备用户关系表
        /// are not touched.
        /// </summary>
        public static string DelDeviceTypeAuth(bool IsGroup)
        {
            if (IsGroup)
            {
                var sql = $@" delete from 配置_设备类型权限关系表 where 机构ID = @groupID";
                return sql;
            }
            else
            {
                var sql = $@" delete from 配置_设备类型权限关系表 where 用户ID = @userID";
                return sql;
            }
        }

        public static string GetGroupDevices(List<string> tableSql)
        {
            var sql = $@"SELECT  s.CODE, acc.设备名称 Name, acc.设备简称 ShortName, l.设备类型 Type, p.编码 PCode, p.设备名称 PName, p.设备简称 PShortName
                    , case when 机构ID is not null then 1 else 0 end as Checked
                    , case when o.NODEVALUE is null then 999999 else o.NODEVALUE end as I
                    FROM ({string.Join(" UNION ", tableSql)}) acc JOIN SCADA_Station s ON acc.编码 = s.CODE
                    LEFT JOIN 配置_设备分组关系表 r on r.设备编码 = s.CODE and 机构ID = @groupID
                    LEFT JOIN 配置_物联设备类型配置表 l on s.LedgerID = l.ID
                    LEFT JOIN ({string.Join(" UNION ", tableSql)}) p on acc.父设备编码 = p.编码
                    LEFT JOIN SYSDATADICTIONARY o on o.NODENAME = l.设备类型 and o.PARENTID  = (select NODEID from SYSDATADICTIONARY WHERE NODENAME = '设备类型排序' ) 
                    WHERE s.CODE is not null and s.是否删除 = 0";
            return sql;
        }

        public static string GetUserDeviceList(List<string> tableSql)
        {
            // The derived table t merges three sources for @userID: devices bound to any group the
            // user holds a role in, devices bound to the user directly, and devices whose type is
            // granted to the user; the inner join to the tableSql union keeps only codes those
            // statements return.
            var sql = $@"SELECT t.Code, acc.设备名称 Name, acc.设备简称 ShortName, ledger.设备类型 Type
                    FROM (
	                    SELECT l.设备编码 Code
	                    FROM FLOW_USER_ROLE r
	                    LEFT JOIN 配置_设备分组关系表 l on r.机构ID = l.机构ID
	                    LEFT JOIN FLOW_GROUPS g on r.机构ID = g.机构ID and g.类型 = 3
	                    WHERE r.用户ID = @userID and l.设备编码 is not null
	                    union
	                    SELECT 设备编码 Code
	                    FROM 配置_设备用户关系表
	                    WHERE 用户ID = @userID
                        union
                        SELECT code FROM 配置_物联设备类型配置表 config 
                        inner join SCADA_Station sta on config.id = sta.LedgerID 
						    inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
						    WHERE isnull(是否删除,0)=0 and 用户ID = @userID				
                    ) t
                    JOIN ({string.Join(" UNION ", tableSql)}) acc ON t.Code = acc.编码
                    LEFT JOIN SCADA_Station s on t.Code = s.CODE
                    LEFT JOIN 配置_物联设备类型配置表 ledger on s.LedgerID = ledger.ID
                    WHERE 1=1";
            return sql;
        }

        public static string GetDeviceUserList()
        {
            // Users reach @deviceCode through a group bound to it, a direct binding or a type
            // grant; each user is then listed per 类型 = 1 group, and users without one are dropped
            // by the not-null check.
            var sql = @"select UserId, u.名称 UserName, d.机构ID DeptID, d.名称 DeptName
                    from (
	                    select r.用户ID UserId
	                    from 配置_设备分组关系表 rd
	                    left join FLOW_USER_ROLE r on rd.机构ID = r.机构ID
	                    where rd.设备编码 = @deviceCode
	                    union
	                    select 用户ID UserId
	                    from 配置_设备用户关系表
	                    where 设备编码 = @deviceCode
                        union
                        	 (select 用户ID UserId from 配置_物联设备类型配置表 config 
                             inner join SCADA_Station sta on config.id = sta.LedgerID 
						        inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
						        where isnull(是否删除,0)=0   and sta.CODE = @deviceCode) 
                    ) t
                    left join FLOW_USERS u on t.UserId = u.用户ID
                    left join FLOW_USER_ROLE r on r.用户ID = u.用户ID 
                    left join FLOW_GROUPS d on r.机构ID = d.机构ID and d.类型 = 1
                    where 1=1 and d.机构ID is not null";
            return sql;
        }

        /// <summary>
        /// Counts a user's devices per device type, from direct bindings plus type grants not
        /// flagged in 是否删除.
        /// </summary>
        public static string GetUserDeviceCount(string userId, string query)
        {
            // query is inserted twice, inside the type-grant branch and in the outer WHERE, so it
            // may only use names valid in both; both scopes alias SCADA_Station as s, so a
            // condition on s resolves in each, and userId is quoted by ToSqlLiteral.
            var sql = $"	select l.设备类型 Name, l.ID  KeyValue, COUNT(0) Num from (			\r\n					select 设备编码 from 配置_设备用户关系表 where 用户ID = {ToSqlLiteral(userId)}\r\n                    union\r\n                    select code 设备编码 from 配置_物联设备类型配置表 config \r\n                    inner join SCADA_Station s on config.id = s.LedgerID \r\n										inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型\r\n										where isnull(是否删除,0)=0 and auth.用户ID =  {ToSqlLiteral(userId)} {query}) r\r\n										 left join SCADA_Station s on r.设备编码 = s.CODE\r\n                    left join 配置_物联设备类型配置表 l on s.LedgerID = l.ID\r\n                    where 1=1 {query}\r\n                    group by l.ID, l.设备类型";
            return sql;
        }

        public static string GetDeviceUserCount(string deviceCode, string query)
        {
            // Counts the users tied to a device per 类型 = 1 group; a user in two such groups counts
            // in both, and query is appended to the outer WHERE, where u, rd, d and r are in
            // scope.
            var sql = $@"select  d.名称 Name, d.机构ID KeyValue, COUNT(0) Num from (			
					select 用户ID from 配置_设备用户关系表 where 设备编码 = {ToSqlLiteral(deviceCode)}
                    union
                    select  auth.用户ID from 配置_物联设备类型配置表 config 
                    inner join SCADA_Station s on config.id = s.LedgerID 
					inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
					where isnull(是否删除,0)=0 and auth.用户ID is not null and s.code ={ToSqlLiteral(deviceCode)}) r
					left join FLOW_USERS u on r.用户ID = u.用户ID
                    left join FLOW_USER_ROLE rd on u.用户ID = rd.用户ID
                    left join FLOW_GROUPS d on rd.机构ID = d.机构ID and d.类型 = 1
                    where d.机构ID is not null  {query}
                    group by d.机构ID, d.名称";
            return sql;
        }

        public static string GetGroupDeptUserount(string groupID, string query)
        {
            // Counts members of groupID per 类型 = 1 group; query is placed inside the derived table
            // d, so it sees u, rd and that inner d, not the outer r.
            var sql = $"select d.名称 Name, d.机构ID KeyValue, COUNT(0) Num\r\n                    from FLOW_USER_ROLE r\r\n                    left join \r\n                    (\r\n\t                    select u.用户ID, d.机构ID, d.名称 from FLOW_USERS u\r\n\t                    left join FLOW_USER_ROLE rd on rd.用户ID = u.用户ID\r\n\t                    left join FLOW_GROUPS d on rd.机构ID = d.机构ID and d.类型 = 1\r\n\t                    where d.机构ID is not null {query}\r\n                    ) d on r.用户ID = d.用户ID\r\n                    where r.机构ID = {ToSqlLiteral(groupID)} and d.机构ID is not null\r\n                    group by d.机构ID, d.名称";
            return sql;
        }

        public static string GetGroupDeviceCount(string groupID, string query)
        {
            // Counts a group's devices by type, with KeyValue holding the 设备类型 text rather than an
            // ID; the union carries 机构ID so the outer r.机构ID filter applies to both branches.
            var sql = $@"select l.设备类型 Name, l.设备类型  KeyValue, COUNT(0) Num
                    from (select 机构ID, 设备编码 from 配置_设备分组关系表  where 机构ID = {ToSqlLiteral(groupID)}
			                union 		
	                     select 机构ID, code 设备编码 from 配置_物联设备类型配置表 config 
                         inner join SCADA_Station sta on config.id = sta.LedgerID 
						     inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
						     where isnull(是否删除,0)=0 AND 机构ID = {ToSqlLiteral(groupID)} )  r
                    left join SCADA_Station s on r.设备编码 = s.CODE
                    left join 配置_物联设备类型配置表 l on s.LedgerID = l.ID
                    where r.机构ID = {ToSqlLiteral(groupID)} {query}
                    group by l.设备类型";
            return sql;
        }

        /// <summary>
        /// When loginUserId is positive and userAccess is true, stations are narrowed by an inner
        /// join to the text from UserAuthSql.GetUserAuthCode(), used as derived table t, so that
        /// text must yield a code column.
        /// </summary>
        public static string GetTotalDevice(string query, int loginUserId, bool userAccess)
        {
            var join = "";
            if(loginUserId > 0 & userAccess)
            {
                join = " inner join (" + UserAuthSql.GetUserAuthCode() + ") t on s.code = t.code";
            }
            // Total counts stations per ledger type; the LedgerID is not null condition drops
            // types left without a station by the left join.
            var sql = $@"select LedgerID TypeID, l.设备类型 Type, COUNT(0) Total  
                    from 配置_物联设备类型配置表 l
                    left join SCADA_Station s on s.LedgerID = l.ID
                    {join}
                    where LedgerID is not null 
                    { query}
                    group by LedgerID,l.设备类型";
            return sql;
        }

        public static string GetCheckedDevice(string query)
        {
            // Checked counts joined rows per type after query is applied; query is the only
            // filter, so it decides which 配置_设备分组关系表 rows count.
            var sql = $@"select l.ID TypeID, COUNT(0) Checked
                    from  配置_物联设备类型配置表 l
                    left join SCADA_Station s on s.LedgerID = l.ID
                    left join 配置_设备分组关系表 r on r.设备编码 = s.CODE
                    where 1=1 {query}
                    group by l.ID";
            return sql;
        }

        public static string GetCheckedDeviceByUserID(string query)
        {
            // Same count over 配置_设备用户关系表.
            var sql = $@"select l.ID TypeID, COUNT(0) Checked
                    from  配置_物联设备类型配置表 l
                    left join SCADA_Station s on s.LedgerID = l.ID
                    left join 配置_设备用户关系表 r on r.设备编码 = s.CODE
                    where 1=1 {query}
                    group by l.ID";
            return sql;
        }

        /// <summary>
        /// Wraps a value as a T-SQL string literal by doubling each single quote, so a'b becomes
        /// 'a''b'; null is treated as an empty string.
        /// </summary>
        private static string ToSqlLiteral(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }
    }
}
