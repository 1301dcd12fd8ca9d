/*
 * Builds the query listing the device codes a login user may see, and the caller binds
 * @loginUserId.
 */
using Panda.ConfCenter;
using Panda.Common;


namespace Panda.Monitor.ApplicationCore
{
    public class UserAuthSql
    {

        /// <summary>
        /// 获取用户权限的的设备编号
        /// </summary>
        /// <returns></returns>
        public static string GetUserAuthCode()
        {
            // Four sources are combined with UNION, which also removes duplicate codes. They are:
            // stations whose device type is granted to a level-1, type-3, fully visible
            // organisation where the user holds a role; devices grouped under such an
            // organisation; devices linked to the user directly; and stations whose device type is
            // granted to the user directly. Only this last branch applies a not-deleted filter.
            return @"select code  from 配置_物联设备类型配置表 config 
                    join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
                    join FLOW_GROUPS gro on gro.机构ID = auth.机构ID and gro.类型 = 3 and gro.VISIBLE = 'all' and gro.级别 = 1
                    join FLOW_USER_ROLE rol on rol.机构ID = gro.机构ID 
                    join SCADA_Station sta on config.id = sta.LedgerID 
                    where rol.用户ID = @loginUserId

                    union 
																				
                    select  rete.设备编码  code from 配置_设备分组关系表 rete 
                    join FLOW_GROUPS gro on gro.机构ID = rete.机构ID and gro.类型 = 3 and gro.VISIBLE = 'all' and gro.级别 = 1
                    join FLOW_USER_ROLE rol on rol.机构ID = gro.机构ID where rol.用户ID = @loginUserId

                    union

                    select rete.设备编码 code from 配置_设备用户关系表 rete 
                    where rete.用户ID = @loginUserId

                    union

                    select code  from 配置_物联设备类型配置表 config 
                    inner join 配置_设备类型权限关系表 auth on auth.设备类型 = config.设备类型
                    inner join SCADA_Station sta on config.id = sta.LedgerID 
                    where isnull(是否删除,0)=0  and 用户ID = @loginUserId ";
        }
    }
}
