/*
 * Applies schema changes that can be repeated to a SQL Server database through IDapperService: one
 * table is created if it is absent, and columns are added to existing tables only when the table
 * exists and the column does not. Each statement is sent as a separate ExecuteAsync call in a
 * fixed order. Every change first checks sys.objects or sys.columns, so running the upgrade again
 * on an upgraded database changes nothing.
 */
using Panda.Common;
using System;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public class DbUpdateService : IDbUpdateService, IScopedAutoDIable, IAutoDIable
    {
        #region 构造函数
        private readonly IDapperService _dapperService;
        private static bool IsUpdate { get; set; }
        public DbUpdateService(IDapperService dapperService)
        {
            _dapperService = dapperService;
        }
        #endregion

        #region 数据库结构升级
        /// <summary>
        /// All statements share one try block and run in sequence, so when one call throws, the
        /// statements after it are not executed on that run, and the caller still gets a completed
        /// task.
        /// </summary>
        public async Task DataBaseUpgrade()
        {
            try
            {
                // The type filter N'U' limits the existence check to user tables, so CREATE TABLE
                // runs only when the table is missing; all three columns allow NULL.
                string sql = @"IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[配置_设备类型权限关系表]') AND type in (N'U'))
                                CREATE TABLE [dbo].[配置_设备类型权限关系表](
	                                [设备类型] [varchar](100) NULL,
	                                [机构ID] [int]  NULL,
	                                [用户ID] [int]  NULL,
                                ) ON [PRIMARY]";
                await _dapperService.ExecuteAsync(sql);
                // The outer if exists skips the whole batch when the table is missing, and each
                // column has its own not-exists guard, so 方案编码 being present already does not stop
                // 适用范围 from being added.
                sql = @"if exists (select * from sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[水质采样方案配置表]') AND type in (N'U'))
                        begin
                        if not exists(select * from sys.columns where name='方案编码' and [object_id]=object_id(N'水质采样方案配置表')) 
	                        alter table 水质采样方案配置表 add 方案编码 varchar(50)
                        if not exists(select * from sys.columns where name='适用范围' and [object_id]=object_id(N'水质采样方案配置表')) 
	                        alter table 水质采样方案配置表 add 适用范围 varchar(255)
                        end ";
                await _dapperService.ExecuteAsync(sql);
                sql = @"if exists (select * from sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[水质化验指标明细表]') AND type in (N'U'))
                        begin
                        if not exists(select * from sys.columns where name='排序' and [object_id]=object_id(N'水质化验指标明细表')) 
	                        alter table 水质化验指标明细表 add 排序 int null
                        end ";
                await _dapperService.ExecuteAsync(sql);
                sql = @"if exists (select * from sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[SCADA_SensorType]') AND type in (N'U'))
                        begin
                        if not exists(select * from sys.columns where name='指标类型' and [object_id]=object_id(N'SCADA_SensorType')) 
	                        alter table SCADA_SensorType add 指标类型 varchar(10) null
                        end ";
                await _dapperService.ExecuteAsync(sql);
                sql = @"if exists (select * from sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[配置_设备监控模型配置表]') AND type in (N'U'))
                        begin
                        if not exists(select * from sys.columns where name='历史曲线指标' and [object_id]=object_id(N'配置_设备监控模型配置表')) 
	                        alter table 配置_设备监控模型配置表 add 历史曲线指标 nvarchar(100) null
                        end ";
                await _dapperService.ExecuteAsync(sql);
                // Later schema steps that follow this pattern of table check, then column check,
                // then ALTER are executed in the order they appear after the earlier steps.
                sql = @"if exists (select * from sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[PointAddressEntry]') AND type in (N'U'))
                        begin
                        if not exists(select * from sys.columns where name='状态指标' and [object_id]=object_id(N'PointAddressEntry')) 
	                        alter table PointAddressEntry add 状态指标 nvarchar(255) null
                        end ";
                await _dapperService.ExecuteAsync(sql);
            }
            catch
            {

            }
        }
        #endregion
    }
}
