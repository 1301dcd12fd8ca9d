/*
 * Builds the query that lists model types from 组态_模型类型表 with how many 组态_模型表 rows share each 类型名称;
 * sqlwhere is appended raw after the filters, so it should start with "and".
 */
using System.Linq;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    public class ConfigurationSql
    {
        /// <summary>
        /// 获取模型类型
        /// </summary>
        /// <returns></returns>
        public static string Get_ModelType(string sqlwhere)
        {
            // SqlFunctionHelper.ISNULL defaults each flag to 0, so types with no models survive
            // the left join and report Number 0.
            var sql = $@"select t.ID as ID,t.类型名称 as Name,count(m.类型名称) as Number,
                           t.创建人 as People,t.创建日期 as CreateTime
                           from 组态_模型类型表 t
                           left join 组态_模型表 m on t.类型名称 = m.类型名称
                           where {SqlFunctionHelper.ISNULL("m.是否删除", "0")}=0 and {SqlFunctionHelper.ISNULL("是否编辑", "0")}=0 { sqlwhere }
                           group by t.类型名称,t.ID,t.类型名称,t.创建人,t.创建日期";
            return sql;
        }
    }
}
