/*
 * Holds SQL that reads every row of the IoT device-type configuration table, giving each Chinese
 * column an English alias.
 */
namespace Panda.Monitor.ApplicationCore
{
    public class SysSettingSql
    {
        /// <summary>
        /// 获取物联设备类型配置，可接着拼接 and 条件
        /// </summary>
        /// <returns></returns>
        public static string GET_IotSetting()
        {
            return @"select ID Id,设备类型 DeviceType,父类型名称 ParentDeviceType,分组名称 GroupName,台账表名 AccountTableName,
                            实时数据表名 RealTimeTableName,历史数据表名 HistoryTableName,统计数据表名 StatisticTableName
                     from 配置_物联设备类型配置表 where 1=1";
        }
    }
}
