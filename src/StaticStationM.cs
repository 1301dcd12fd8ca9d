using Panda.Common;
using SqlSugar;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;
using System.Text.Json.Serialization;


namespace Panda.Monitor.ApplicationCore
{

   
    /// <summary>
    /// Adds an output file name to the run-log query; the filter fields come from QueryRunLog.
    /// </summary>
    public class ExportRunLog : QueryRunLog
    {
        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName { get; set; }
    }

    /// <summary>
    /// DecimalBit, IsShow and Deviation are nullable but start at 0, so they are null only when a
    /// caller or deserializer sets null explicitly.
    /// </summary>
    public class Quota
    {
        /// <summary>
        /// 指标名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 小数位数
        /// </summary>
        public int? DecimalBit { get; set; } = 0;

        /// <summary>
        /// 是否展示
        /// </summary>
        public int? IsShow { get; set; } = 0;

        /// <summary>
        /// 类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 格式化
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// 样式（GW GD主表 普通即可 不设置样式  ）
        /// </summary>
        public string Style { get; set; }
        /// <summary>
        /// 偏差值
        /// </summary>
        public double? Deviation { get; set; } = 0;
        /// <summary>
        /// 所属组别
        /// </summary>
        public string GroupName { get; set; }
    }

    /// <summary>
    /// Both members start non-null, so consumers can append fields or read the time without a null
    /// check.
    /// </summary>
    public class RunLogHistory
    {
        /// <summary>
        /// 记录时间
        /// </summary>
        public string TempTime { get; set; } = "";

        /// <summary>
        /// 历史数据
        /// </summary>
        public List<RunLogField> RunLogList { get; set; } = new List<RunLogField>();
    }

    public class RunLogField
    {
        /// <summary>
        /// 字段名称
        /// </summary>
        public string FieldName { get; set; } = "";

        /// <summary>
        /// 字段内容
        /// </summary>
        public string FieldValue { get; set; } = "";
    }


    public class PointAddressM
    {
        public int? DecimalPoint { get; set; }

        public string PointAddressName { get; set; }

        public string Unit { get; set; }
        public string CODE { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Three property names are Chinese captions. Mapping and JSON keys follow these names as
    /// written, so renaming them changes both.
    /// </summary>
    public class HisAlarmM
    {
        public string Code { get; set; }
        public string 开始时间 { get; set; }
        public string 结束时间 { get; set; }
        public string 报警内容 { get; set; }
        public string Name { get; set; }
    }


    public class TempTable
    {
        public string ChildDeviceName { get; set; }
        public string ParentDeviceName { get; set; }
        public string ChildCode { get; set; }
    }


    public class SensorM
    {
        public int ID { get; set; }
    }

    public class HisSensorLineM
    {
        public int SensorID { get; set; }
        public double avgPV { get; set; }
        public double jfcPV { get; set; }
        public int num { get; set; }
    }

    public class HisSensorLine2M
    {
        public double PV { get; set; }
    }

    public class HisSensorLine3M
    {
        public int SensorID { get; set; }
        public double PV { get; set; }
        public string arrivalTime { get; set; }
        public DateTime PT { get; set; }
    }

    //任务统计返回
    public class TypeInfo
    {
        public string typeName { get; set; }    //设备类型
        public int mNum { get; set; }           //指标数量
        public string cPeople { get; set; }     //关联人员
        public string cTime { get; set; }       //记录时间
        public string values { get; set; }
    }

    public class TypeInfoDto
    {
        /// <summary>
        /// This is the DataAnnotations Column attribute, not the SqlSugar SugarColumn used on
        /// NationalStandardIndexInfo in this file.
        /// </summary>
        [Column("名称")]
        public string name { get; set; }//设备类型

        public string IDs { get; set; }//指标名称
    }


    /// <summary>
    /// Carries the same figures as VmsDevices but with PascalCase members. Member names are the
    /// serialized keys, so the two shapes are not interchangeable.
    /// </summary>
    public class IotDevices
    {
        public int? DeviceTotalCount { get; set; }

        public string OnlineRate { get; set; }

        public List<CategoryData> ProtocolDetails { get; set; } = new List<CategoryData>();

        public List<CategoryData> DeviceTypeDetails { get; set; } = new List<CategoryData>();
    }

    /// <summary>
    /// Member names, factorylDetails included, stay as they stand because they form the serialized
    /// keys.
    /// </summary>
    public class VmsDevices
    {

        public int? deviceTotalCount { get; set; }
        public string onlineRate { get; set; }

        public List<CategoryData> protocolDetails { get; set; } = new List<CategoryData>();

        public List<CategoryData> factorylDetails { get; set; } = new List<CategoryData>();
    }


    public class PerformaceMonitor
    {
        /// <summary>
        /// 读取速率 kb/s
        /// </summary>
        public string ReadRate { get; set; }
        /// <summary>
        /// 写入速率 kb/s
        /// </summary>
        public string WriteRate { get; set; }
        /// <summary>
        /// Cpu使用率
        /// </summary>
        public string Cpu { get; set; }

        /// <summary>
        /// 内存使用率
        /// </summary>
        public string Memory { get; set; }
    }

    /// <summary>
    /// TodayIncrese, OnlineRate and DataSize are strings, so any formatting is done before
    /// assignment and clients receive text, not numbers.
    /// </summary>
    public class PlatformSum
    {
        /// <summary>
        /// 总数
        /// </summary>
        public int? DeviceTotalCount { get; set; }

        /// <summary>
        /// 在线设备总数
        /// </summary>
        public int? DeviceOnlineCount { get; set; }

        /// <summary>
        /// 当天新增
        /// </summary>
        public string TodayIncrese { get; set; }

        /// <summary>
        /// 在线率
        /// </summary>
        public string OnlineRate { get; set; }

        /// <summary>
        /// 数据总量
        /// </summary>
        public string DataSize { get; set; }

        /// <summary>
        /// Both lists start empty, so a platform with no devices serializes [] rather than null.
        /// </summary>
        public List<CategoryData> ProtocolDetails { get; set; } = new List<CategoryData>();


        public List<DeviceTypeDetail> DeviceTypeDetails { get; set; } = new List<DeviceTypeDetail>();
    }

    /// <summary>
    /// DeviceCount and OnlieCount are nullable, so a count never filled in stays null and remains
    /// distinguishable from 0.
    /// </summary>
    public class CategoryData
    {
        public string Name { get; set; }
        public int? DeviceCount { get; set; }
        public int? OnlieCount { get; set; }
    }

    public class DeviceTypeDetail
    {
        public string deviceType { get; set; }
        public int? deviceCount { get; set; }
        public int? sensorCount { get; set; }

        public string OnlineRate { get; set; }
    }

    public class DeviceDM
    {
        public string type { get; set; }
        public int total { get; set; }
        public int sensorCount { get; set; }
        public int online { get; set; }
        public string protocolType { get; set; }

    }
    public class NameSpace
    {
        /// <summary>
        /// 数据量
        /// </summary>
        public string database_size { get; set; }
    }

    /// <summary>
    /// Here database_size is a decimal, while NameSpace.database_size is a string; static_time
    /// stays as text.
    /// </summary>
    public class DataBaseSize
    {
        public string static_time { get; set; }
        public decimal database_size { get; set; }
    }

    /// <summary>
    /// code carries [JsonIgnore], so System.Text.Json neither writes nor reads it; it can only be
    /// set in server code.
    /// </summary>
    public class DeviceReceiveLog
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// 发送内容
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 协议
        /// </summary>
        public string protocal { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        public string guid { get; set; }

        /// <summary>
        /// 频率
        /// </summary>
        public string frequency { get; set; }

        public string userName { get; set; }

        /// <summary>
        /// 发送时间
        /// </summary>
        public string time { get; set; }
        /// <summary>
        /// 业务编码
        /// </summary>
        [JsonIgnore]
        public string code { get; set; }
    }


    public class VmsLog
    {
        /// <summary>
        /// 设备编号
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 父设备编号
        /// </summary>
        public string parentName { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 厂家
        /// </summary>
        public string factory { get; set; }

        /// <summary>
        /// 协议
        /// </summary>
        public string protocol { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string username { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string password { get; set; }

        /// <summary>
        /// rtsp源
        /// </summary>
        public string address { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int port { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string device_type { get; set; }

        /// <summary>
        /// 通道
        /// </summary>
        public int channel { get; set; }

        /// <summary>
        /// 父设备编码
        /// </summary>
        public string parent_id { get; set; }

        /// <summary>
        ///  业务编码
        /// </summary>
        public string site_code { get; set; }

        /// <summary>
        /// 主码流
        /// </summary>
        public string main_url { get; set; }

        /// <summary>
        /// 子码流
        /// </summary>
        public string sub_url { get; set; }

        /// <summary>
        /// 设备连接状态码
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public int is_active { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string created_at { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public string updated_at { get; set; }
    }

    /// <summary>
    /// list has no initializer, unlike the other list members here, so it is null when the payload
    /// omits it; check it before iterating.
    /// </summary>
    public class CivResponse
    {

        public int current { get; set; }
        public int pageSize { get; set; }
        public int total { get; set; }
        public List<CivDataLog> list { get; set; }
    }
    public class CivDataLog
    {

        /// <summary>
        /// 任务名称
        /// </summary>
        public string taskName { get; set; }

        /// <summary>
        /// 数据源名称
        /// </summary>
        public string sourceName { get; set; }

        /// <summary>
        /// 模型名称
        /// </summary>
        public string modelName { get; set; }


        /// <summary>
        /// 组名称
        /// </summary>
        public string groupName { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? createTime { get; set; }

        /// <summary>
        /// 绑定id
        /// </summary>
        public string jobId { get; set; }

        /// <summary>
        /// 数据源类型  restful mysql postgre
        /// </summary>
        public string sourceType { get; set; }
    }

    /// <summary>
    /// select starts empty, so a type with no options still yields an array.
    /// </summary>
    public class LogSelect
    {
        public string type { get; set; }
        public List<SelectItem> select { get; set; } = new List<SelectItem>();
    }

    public class SelectItem
    {
        public string key { get; set; }
        public string value { get; set; }
    }


    public class CivDataDbType
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 连接名称
        /// </summary>
        public string connectionName { get; set; }
    }

    public class ReportTemplateModel
    {
        public int TemplateID { get; set; }

        public string Name { get; set; }

        public string PreviewPath { get; set; }

        public string TemplatePath { get; set; }

        public int ID { get; set; }

        public string ParamName { get; set; }

        public string VariableName { get; set; }

        public string Form { get; set; }

        public string AssignmentType { get; set; }

        public string DefaultValue { get; set; }

        public string Explain { get; set; }

        public string TemplateType { get; set; }

        public int SchemeId { get; set; }
    }

    /// <summary>
    /// 任务统计查询结果
    /// </summary>
    public class SampleResultRecord
    {
        /// <summary>
        /// 样品
        /// </summary>
        public string SampleName { get; set; }

        /// <summary>
        /// 样品类型
        /// </summary>
        public string SampleType { get; set; }

        /// <summary>
        /// 检测日期
        /// </summary>
        public DateTime TestedDate { get; set; }

        /// <summary>
        /// 检测结果
        /// </summary>
        public string TestResult { get; set; }

        /// <summary>
        /// 采样点ID
        /// </summary>
        public int PointID { get; set; }

        /// <summary>
        /// 采样点名称
        /// </summary>
        public string PointName { get; set; }

        /// <summary>
        /// 采样编码
        /// </summary>
        public string RecordCode { get; set; }

        /// <summary>
        /// 业务类型
        /// </summary>
        public string BussinessType { get; set; }

        /// <summary>
        /// 采样时间
        /// </summary>
        public DateTime SampleTime { get; set; }

        /// <summary>
        /// 化验结果，1合格，0不合格
        /// </summary>
        public int? Result { get; set; }

        /// <summary>
        /// 是否已化验
        /// </summary>
        public int IsTested { get; set; }

        /// <summary>
        /// 是否审核
        /// </summary>
        public int IsCheck { get; set; }

        /// <summary>
        /// 附件路径
        /// </summary>
        public string AttPath { get; set; }

        /// <summary>
        /// 采样点是否评价
        /// </summary>
        public string IsRemark { get; set; }
    }
    /// <summary>
    /// 总查询结果
    /// </summary>
    public class SampleResultStatic
    {
        /// <summary>
        /// 合格数量
        /// </summary>
        public int Qualify { get; set; }

        /// <summary>
        /// 不合格数量
        /// </summary>
        public int UnQualify { get; set; }

        /// <summary>
        /// 非方案内数量
        /// </summary>
        public int UnTest { get; set; }
        /// <summary>
        /// 合格率
        /// </summary>
        public string QualifyRate
        {
            get
            {
                // Only tested outcomes count toward the rate. UnTest is left out of the
                // denominator, so items outside the scheme neither raise nor lower it.
                int qualifyCount = Qualify + UnQualify;
                // With no tested items the rate reports full compliance instead of dividing by
                // zero.
                if (qualifyCount == 0) { return "100%"; }
                // The 100d literal forces floating-point division; with integer arithmetic, 3
                // passed out of 4 would give 0 instead of 75. Example: Qualify 3, UnQualify 1,
                // UnTest 5 gives 100*3/4 = 75, returned as "75%".
                return (100d * this.Qualify / (qualifyCount)).ToDouble(2) + "%";
            }
            // Assigned values are discarded, so an incoming QualifyRate never replaces the one
            // computed from the counts.
            set { }
        }

        /// <summary>
        /// 总数
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// 结果列表
        /// </summary>
        public PagedList<SampleResultRecord> list { get; set; } = new PagedList<SampleResultRecord>();

        /// <summary>
        /// 业务类型合格统计
        /// </summary>
        public List<SampleResultCount> BussinessStatics { get; set; }

        /// <summary>
        /// 超标记录数
        /// </summary>
        public int NotGoodCount { get; set; }

        /// <summary>
        /// 已上传未评价数
        /// </summary>
        public int UploadNoRemarkCount { get; set; }

        /// <summary>
        /// 已审核检测数
        /// </summary>
        public int TestCount { get; set; }

        /// <summary>
        /// 已检测未审核数
        /// </summary>
        public int TestNoCheckCount { get; set; }

        /// <summary>
        /// 已上传数
        /// </summary>
        public int UploadCount { get; set; }

        /// <summary>
        /// 未检测已上传未评价数
        /// </summary>
        public int NoRemarkUploadCount { get; set; }

        /// <summary>
        /// 已检测数
        /// </summary>
        public int UploadNoCheckCount { get; set; }

        /// <summary>
        /// 已审核记录（分页）
        /// </summary>
        public PagedList<SampleResultRecord> Records { get; set; }
    }

    /// <summary>
    /// 水质统计
    /// </summary>
    public class WataerStatic
    {

        /// <summary>
        /// 监测点总数
        /// </summary>
        public int MonitorCount { get; set; }

        /// <summary>
        /// 记录总数
        /// </summary>
        public int RecordCount { get; set; }

        /// <summary>
        /// 合格率
        /// </summary>
        public double? PassRate { get; set; }

        /// <summary>
        /// 水边类型
        /// </summary>
        public Dictionary<string, double?> TypePassRate { get; set; } = new Dictionary<string, double?>();
    }

    /// <summary>
    /// 水质显示详细信息
    /// </summary>
    public class WaterStaicDetail
    {
        public int ID { get; set; }

        public string type { get; set; }

        public string waterType { get; set; }

        public string name { get; set; }

        /// <summary>
        /// result is nullable, so a record without an outcome stays null instead of defaulting to
        /// 0.
        /// </summary>
        public int? result { get; set; }

        public DateTime? recordTime { get; set; }

        public string sensors { get; set; }

        public string position { get; set; }

        public string deviceCode { get; set; }

        public string templateName { get; set; }

        public string isRemark { get; set; }
    }

    /// <summary>
    /// 水质统计查询条件
    /// </summary>
    public class WaterStaticQuery
    {
        /// <summary>
        /// (source/dest)
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        [Required]
        public string deviceType { get; set; }

        /// <summary>
        /// 水体类型
        /// </summary>
        public string waterType { get; set; }

        /// <summary>
        /// 采样点
        /// </summary>
        [Required]
        public string sensors { get; set; }

        /// <summary>
        /// 查询条件
        /// </summary>
        public string query { get; set; }

        /// <summary>
        /// 页索引
        /// </summary>
        public int pageIndex { get; set; }

        /// <summary>
        /// 分页大小
        /// </summary>
        public int pageSize { get; set; }

        /// <summary>
        /// 用户id
        /// </summary>
        public int userID{get;set;}

        public bool userAccess{get;set;}
    }

    public class StaticM
    {
        /// <summary>
        /// 水体类型
        /// </summary>
        public int dataType { get; set; }

        public string type { get; set; }

        public int? result { get; set; }

        /// <summary>
        /// 记录总数
        /// </summary>
        public int total { get; set; }

        /// <summary>
        /// 采样点个数
        /// </summary>
        public int testCount { get; set; }

    }


    //质控
    public class TestedTask
    {
        /// <summary>
        /// 水质采样记录
        /// </summary>
        public WaterSampleRecord Record { get; set; }
        public string SampleName { get; set; }//质控样名称
        public string SchemeName { get; set; }//质控方案名称
        /// <summary>
        /// details starts empty, so a task with no indicator results serializes an empty array.
        /// </summary>
        public List<StandardIndicators> details { get; set; } = new List<StandardIndicators>();
    }

    /// <summary>
    /// sortFields defaults to 采样时间 descending, with a leading space, and applies whenever a caller
    /// sends no ordering.
    /// </summary>
    public class Q_Record
    {
        /// <summary>
        /// 方案名称
        /// </summary>
        public string bussinessName { get; set; }
       
        /// <summary>
        /// 方案类型
        /// </summary>
        public string bussinessType { get; set; }
        
        /// <summary>
        /// 方案
        /// </summary>
        public int schemeID { get; set; }

        /// <summary>
        /// 采样点
        /// </summary>
        public int pointID { get; set; }

        /// <summary>
        /// 是否检测
        /// </summary>
        public int? isTest { get; set; }

        /// <summary>
        /// 采样时间
        /// </summary>
        public DateTime? recordDateFrom { get; set; }

        /// <summary>
        /// 采样时间
        /// </summary>
        public DateTime? recordDateTo { get; set; }

        /// <summary>
        /// 检测时间
        /// </summary>
        public DateTime? testDateFrom { get; set; }

        /// <summary>
        /// 检测时间
        /// </summary>
        public DateTime? testDateTo { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public string sortFields { get; set; } = " 采样时间 desc";
        
        /// <summary>
        /// 页索引
        /// </summary>
        public int pageIndex { get; set; }

        /// <summary>
        /// 分页大小
        /// </summary>
        public int pageSize { get; set; }

        /// <summary>
        /// 用户id
        /// </summary>
        public int userID{get;set;}

        public bool userAccess{get;set;}
    }
    /// <summary>
    /// [Required] on record is satisfied by its non-null default, so validation fails only when a
    /// request sends record as null explicitly.
    /// </summary>
    public class TestTaskInfo
    {
        /// <summary>
        /// 样品信息
        /// </summary>
        [Required]
        public WaterSampleRecord record { get; set; } = new WaterSampleRecord();
        /// <summary>
        /// 样品检测结果
        /// </summary>
        public List<StandardIndicators> details { get; set; } = new List<StandardIndicators>();
    }
    /// <summary>
    /// 出水管控指标
    /// </summary>
    public class NationalStandardIndexInfo
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 方案编码
        /// </summary>
        [SugarColumn(ColumnName = "方案编码")]
        public string SchemeCode { get; set; }

        /// <summary>
        /// 指标名称
        /// </summary>
        [SugarColumn(ColumnName = "指标名称")]
        public string IndicatorName { get; set; }

        /// <summary>
        /// 指标单位
        /// </summary>
        [SugarColumn(ColumnName = "指标单位")]
        public string IndicatorUnit { get; set; }
        
        /// <summary>
        /// 指标大类
        /// </summary>
        [SugarColumn(ColumnName = "指标大类")]
        public string IndicatorBroadCategory { get; set; }

        /// <summary>
        /// 指标类别
        /// </summary>
        [SugarColumn(ColumnName = "指标类别")]
        public string IndicatorCategory { get; set; }

        /// <summary>
        /// 低限
        /// </summary>
        [SugarColumn(ColumnName = "低限")]
        public float? LowerValue { get; set; }

        /// <summary>
        /// 高限
        /// </summary>
        [SugarColumn(ColumnName = "高限")]
        public float? HigherValue { get; set; }

        /// <summary>
        /// 高限符号
        /// </summary>
        [SugarColumn(ColumnName = "高限符号")]
        public string HighSign { get; set; }

        /// <summary>
        /// 低限符号
        /// </summary>
        [SugarColumn(ColumnName = "低限符号")]
        public string LowSign { get; set; }

        /// <summary>
        /// 标准值
        /// </summary>
        [SugarColumn(ColumnName = "标准值")]
        public string StandardValue { get; set; }

        /// <summary>
        /// 标准要求
        /// </summary>
        [SugarColumn(ColumnName = "标准要求")]
        public string Remark { get; set; }

        /// <summary>
        /// 取值类型
        /// </summary>
        [SugarColumn(ColumnName = "取值类型")]
        public string ValueType { get; set; }
    }


}
