/*
 * Builds SQL over the work-order field configuration tables.
 */
using System.Linq;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 工单相关 SQL 查询
    /// </summary>
    public class WorkOrderSql
    {
        public static string GET_WOFields(string whereStr)
        {
            // The comma join to information_schema.columns keeps only configured fields that still
            // exist as real table columns. whereStr must start with AND or be empty.
            return @"select t1.*,t2.表格样式 from 工单表字段配置表 t1  
                            left join 工单表配置表 t2 on t1.表名=t2.表名,information_schema.columns where 1=1  " + whereStr + @" 
                            and t1.表名 = information_schema.columns.TABLE_NAME and t1.字段名 = information_schema.columns.COLUMN_NAME  
                            order by 显示顺序 asc";
        }

        public static string Get_DeviceSetting()
        {
            // Lists field configuration rows for tables that serve as a device type's ledger
            // table, each prefixed with that type. The trailing "where 1=1" lets callers append
            // AND conditions.
            return @"select b.设备类型,a.* from 工单表字段配置表 a join 配置_物联设备类型配置表 b on a.表名 = b.台账表名 where 1=1  ";
        }
    }
}
