using SqlSugar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Panda.Monitor.ApplicationCore
{
    #region 报警逻辑配置

    public class AlarmSchemeInfo
    {
        public String DeviceType { get; set; }

        public List<Scheme> SchemeList { get; set; }

    }
    public class Scheme
    {
        public int ID { get; set; }
        public String Name { get; set; }
        public bool IsEnabled { get; set; }

    }



    public class AlarmReturnInfo
    {
        public String DeviceCode { get; set; }
        public String DeviceName { get; set; }

        public List<SensorAlarmInfo> SensorAlarmInfos { get; set; }

    }


    public class SensorAlarmInfo
    {
        /// <summary>
        /// JsonIgnore keeps the device code and name out of each sensor entry, because
        /// AlarmReturnInfo already carries them once for the whole list.
        /// </summary>
        [JsonIgnore]
        public String DeviceCode { get; set; }
        [JsonIgnore]
        public String DeviceName { get; set; }
        public int SensorId { get; set; }
        public String SenName { get; set; }
        public String ValueType { get; set; }
        /// <summary>
        /// The limits are strings, so whoever compares them against readings has to parse them
        /// first.
        /// </summary>
        public String AlarmLowlowLimit { get; set; }
        public String AlarmLowLimit { get; set; }
        public String AlarmHighhighLimit { get; set; }
        public String AlarmHighLimit { get; set; }
        public String FixedAlarmValue { get; set; }

    }

    #endregion


    #region 报警实体类
    public class AlarmAdvice
    {
        public String Type { get; set; }

        public String Title { get; set; }

        public int Num { get; set; }


        public String Advice { get; set; }
    }

    /// <summary>
    /// HNum, TNum and their ratios are doubles while Num is an int.
    /// </summary>
    public class AlarmYoY
    {
        public double HNum { get; set; }

        public double TNum { get; set; }

        public double HRatio { get; set; }

        public double TRatio { get; set; }

        public int Num { get; set; }

        public List<YoyML> list { get; set; } = new List<YoyML>();



    }
    public class YoyM
    {
        public int Num { get; set; }

        public string Level { get; set; }

        public string Time { get; set; }

    }

    public class YoyML
    {
        public string Time { get; set; }

        /// <summary>
        /// Each dictionary starts empty, so a time slot with no entries still serializes as an
        /// empty object rather than null.
        /// </summary>
        public Dictionary<String, int> Value { get; set; } = new Dictionary<String, int>();
    }


    /// <summary>
    /// 报警故障设备
    /// </summary>
    public class AlarmFaultModel
    {
        public string DeviceName { get; set; }

        public int Num { get; set; }

        public string Contnet { get; set; }

    }

    public class Evalution_T
    {
        public Double Time { get; set; }

        public int Num { get; set; }

        public string Type { get; set; }

    }


    public class Evaluation
    {
        public double TotalNum { get; set; }

        public int FaultNum { get; set; }

        public int CommonNum { get; set; }

        public int SysAlarmNum { get; set; }

        public int UrgentNum { get; set; }


        /// <summary>
        /// Both capability objects are created with the evaluation, so they are never null even
        /// when none of their rates are set.
        /// </summary>
        public Capability2 Capability2 { get; set; } = new Capability2();


        public Capability1 Capability1 { get; set; } = new Capability1();


    }


    public class Capability2
    {
        /// <summary>
        /// Every rate here is nullable, so a missing rate stays null instead of reading as 0.
        /// </summary>
        public Double? ResumeRate { get; set; }

        public Double? AvgRepairTime { get; set; }

        public Double? AvgResponseTime { get; set; }

        public Double? UrgentRate { get; set; }

        public Double? UrgentResumeRate { get; set; }

        public Double? UrgentAvgRepairTime { get; set; }

    }

    public class Capability1
    {

        public Double? RsponseRate { get; set; }

        public Double? ExcuteRate { get; set; }

        public Double? UrgentCapability { get; set; }

        public Double? RepairCapability { get; set; }

        public Double? FeedBackRate { get; set; }
    }


    public class AlarmCountStatics
    {
        public string Time { get; set; }

        public int Num { get; set; }

    }

    public class AlarmStatics
    {

        public List<AlarmTypeData> TypeList { get; set; } = new List<AlarmTypeData>();
        public List<AlarmTypeData> DegreeList { get; set; } = new List<AlarmTypeData>();
        public List<AlarmTypeData> StatusList { get; set; } = new List<AlarmTypeData>();
        public List<AlarmTypeData> DurationList { get; set; } = new List<AlarmTypeData>();
        public List<AlarmTypeData> FrequencyList { get; set; } = new List<AlarmTypeData>();


    }

    public class AlarmTypeData
    {
        public String Type { get; set; }
        public int Num { get; set; }
        public double Rate { get; set; }
        /// <summary>
        /// JsonIgnore keeps DataType out of the serialized output while it stays available to code
        /// on the server.
        /// </summary>
        [JsonIgnore]
        public int DataType { get; set; }
    }

    public class AlarmStatic
    {

        public string deviceType { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public bool IsFocus { get; set; }
        public int CommonNum { get; set; }
        public int UrgentNum { get; set; }

    }
    #endregion

    /// <summary>
    /// 报警数据
    /// </summary>
    [Description("报警记录")]
    public class AlarmRecord
    {
        /// <summary>
        /// Records starts as an empty list, so code can add child records without checking it for
        /// null first.
        /// </summary>
        public AlarmRecord()
        {
            Records = new List<AlarmRecord>();
        }

        /// <summary>
        /// 报警ID
        /// </summary>
        [Description("报警记录ID")]
        public int LogID { get; set; }

        /// <summary>
        /// 报警方案ID
        /// </summary>
        [Description("报警方案ID")]
        public int ProID { get; set; }

        /// <summary>
        /// 报警方案名称
        /// </summary>
        [Description("报警方案名称")]
        public String ProName { get; set; }

        /// <summary>
        /// 报警类型：数据报警、离线报警、故障报警、视频报警
        /// </summary>
        [Description("报警类型")]
        public String Type { get; set; }
        public String TypeUnit { get; set; }


        /// <summary>
        /// 设备类型
        /// </summary>
        [Description("设备类型")]
        public String DType { get; set; }

        /// <summary>
        /// 父级设备类型
        /// </summary>
        [Description("父设备类型")]
        public String PDType { get; set; }

        /// <summary>
        /// 报警级别：超低报警、低报警、高报警、超高报警、离线报警、故障报警、视频报警
        /// </summary>
        [Description("报警级别")]
        public String Level { get; set; }

        /// <summary>
        /// 站点ID
        /// </summary>
        [Description("报警站点ID")]
        public int StaID { get; set; }

        /// <summary>
        /// 父级站点编码
        /// </summary>
        [Description("报警站点父设备编码")]

        public String PStaCode { get; set; }

        /// <summary>
        /// 站点编码
        /// </summary>
        [Description("报警站点编码")]
        public String StaCode { get; set; }

        /// <summary>
        /// 站点名称
        /// </summary>
        [Description("报警站点名称")]
        public String StaName { get; set; }


        /// <summary>
        /// 传感器ID
        /// </summary>
        [Description("传感器ID")]
        public int SenID { get; set; }

        /// <summary>
        /// 传感器名称
        /// </summary>
        [Description("传感器名称")]
        public String SenName { get; set; }

        /// <summary>
        /// 报警触发时的参考值
        /// </summary>
        [Description("报警参考值")]
        public String ReferValue { get; set; }

        /// <summary>
        /// 报警时实时值
        /// </summary>
        [Description("报警实时值")]
        public String Value { get; set; }
        [Description("报警实时值单位")]
        public String Unit { get; set; }


        /// <summary>
        /// 报警开始时间
        /// </summary>
        [Description("报警开始时间")]
        public String StartTime { get; set; }

        /// <summary>
        /// 报警结束时间
        /// </summary>
        [Description("报警结束时间")]
        public String EndTime { get; set; }

        /// <summary>
        /// 报警说明
        /// </summary>
        [Description("报警说明")]
        public String Content { get; set; }

        /// <summary>
        /// 自定义报警内容
        /// </summary>
        [Description("自定义报警内容")]
        public String CustomContent { get; set; }

        /// <summary>
        /// 完整描述信息
        /// </summary>
        [Description("完整描述信息")]
        public String Msg { get; set; }

        /// <summary>
        /// 报警通知联系人
        /// </summary>
        [Description("报警通知人员")]
        public String Person { get; set; }

        /// <summary>
        /// 报警通知方式
        /// </summary>
        [Description("报警通知方式")]
        public String Notify { get; set; }

        /// <summary>
        /// 报警是否已结束
        /// </summary>
        [Description("报警是否结束")]
        public bool IsEnd { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Description("备注")]
        public String Note { get; set; }

        /// <summary>
        /// 报警反馈ID
        /// </summary>
        [Description("反馈ID")]
        public String FeedBackID { get; set; }

        /// <summary>
        /// 报警反馈人
        /// </summary>
        [Description("反馈人")]
        public String FeedBackMan { get; set; }

        /// <summary>
        /// 报警反馈时间
        /// </summary>
        [Description("反馈时间")]
        public String FeedBackTime { get; set; }

        /// <summary>
        /// 报警反馈内容
        /// </summary>
        [Description("反馈内容")]
        public String FeedBackInfo { get; set; }

        /// <summary>
        /// 处理状态
        /// </summary>
        [Description("处理状态")]
        public String ProcessState { get; set; }


        /// <summary>
        /// 组合规则
        /// </summary>
        [Description("组合规则")]
        public String CombiRules { get; set; }

        /// <summary>
        /// 站点是否关注
        /// </summary>
        [Description("报警站点是否关注")]
        public bool StaIsAttention { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Description("备注")]
        public string Marks { get; set; }
        /// <summary>
        /// Records has no Description attribute, so anything that lists fields by their Description
        /// skips it.
        /// </summary>
        public List<AlarmRecord> Records { get; set; }
        /// <summary>
        /// IsTransWorkOrder is an int, not a bool, so its value is not limited to two states.
        /// </summary>
        public int IsTransWorkOrder { get; set; }
    }

   

    #region 安防监控报警
    /// <summary>
    /// 查询实时数据-视频汇聚平台通道信息
    /// </summary>
    internal class DoorDto
    {

    }

    /// <summary>
    /// Required on an int has no effect, because an omitted page index binds as 0 and passes
    /// validation; the same holds for every int page field below.
    /// </summary>
    public class QueryPersonTrackParam
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        [Required]
        public string StartTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [Required]
        public string EndTime { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string OrganName { get; set; }
        /// <summary>
        /// 人员ID
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// 关键词
        /// </summary>
        public string KeyWord { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        [Required]
        public int PageIndex { get; set; }
        /// <summary>
        /// 分页数
        /// </summary>
        [Required]
        public int PageSize { get; set; }
    }

    /// <summary>
    /// UserID is a string here but an int in QueryPersonTrackParam, so the value has to be
    /// converted between the two requests.
    /// </summary>
    public class QueryPersonTrackRecordParam
    {
        /// <summary>
        /// 人员ID
        /// </summary>
        [Required]
        public string UserID { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        [Required]
        public string StartTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [Required]
        public string EndTime { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
    }

    /// <summary>
    /// None of the time fields are Required, so either end of the range may arrive null.
    /// </summary>
    public class QueryRecodeParam
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string OrganName { get; set; }
        /// <summary>
        /// 人员ID
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// 关键词
        /// </summary>
        public string KeyWord { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        [Required]
        public int PageIndex { get; set; }
        /// <summary>
        /// 分页数
        /// </summary>
        [Required]
        public int PageSize { get; set; }
        /// <summary>
        /// 开门方式
        /// </summary>
        public string OpenWay { get; set; }
        /// <summary>
        /// 开门结果
        /// </summary>
        public string Status { get; set; }
    }

    /// <summary>
    /// Required on UserID cannot reject a missing value, because an int defaults to 0.
    /// </summary>
    public class QueryStaticsParam
    {
        /// <summary>
        /// 人员ID
        /// </summary>
        [Required]
        public int UserID { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 关键词
        /// </summary>
        public string KeyWord { get; set; }
    }

    public class DeviceRealInfoParam
    {
        /// <summary>
        /// 人员ID
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        [Required]
        public int PageIndex { get; set; }
        /// <summary>
        /// 分页数
        /// </summary>
        [Required]
        public int PageSize { get; set; }
        /// <summary>
        /// 查询条件
        /// </summary>
        public string QueryInfo { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 是否关注
        /// </summary>
        public bool IsFocus { get; set; }
        /// <summary>
        /// 时段
        /// </summary>
        public string Period { get; set; }
    }

    public class AlarmRealTimeParam
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 报警级别
        /// </summary>
        [Required]
        public string Level { get; set; }
        /// <summary>
        /// 报警类型
        /// </summary>
        [Required]
        public string Type { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        [Required]
        public int PageIndex { get; set; }
        /// <summary>
        /// 分页数
        /// </summary>
        [Required]
        public int PageSize { get; set; }
        /// <summary>
        /// 人员ID
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// DateFrom and DateTo are DateTime values rather than strings, so a missing date binds as
    /// DateTime.MinValue and still satisfies Required.
    /// </summary>
    public class DoorStatusParam
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        [Required]
        public DateTime DateFrom { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [Required]
        public DateTime DateTo { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        [Required]
        public string Code { get; set; }
    }

    public class CodeParam
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        [Required]
        public string Code { get; set; }
    }

    public class QueryDoorInfoParam
    {
        /// <summary>
        /// 门禁品牌
        /// </summary>
        public string Brand { get; set; }
        /// <summary>
        /// 门禁名称
        /// </summary>
        public string KeyWord { get; set; }
        /// <summary>
        /// 当前登录人员id
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// 是否监管
        /// </summary>
        public bool UserAccess { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        [Required]
        public int PageIndex { get; set; }
        /// <summary>
        /// 分页数
        /// </summary>
        [Required]
        public int PageSize { get; set; }
    }

    /// <summary>
    /// Every field is optional, so the handler must check which ones are set.
    /// </summary>
    public class SaveDoorInfoParam
    {
        /// <summary>
        /// 门禁编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 门禁名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 门禁品牌
        /// </summary>
        public string Brand { get; set; }
        /// <summary>
        /// 门禁型号
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// 门禁序列号
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// 门禁IP
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// 门禁端口号
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// 门禁协议
        /// </summary>
        public string Protocol { get; set; }
        /// <summary>
        /// 绑定设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 绑定设备编码
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 绑定设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string pwd { get; set; }

        /// <summary>
        /// 请求协议：http或https。
        /// </summary>
        public string HostUrl { get; set; }
        /// <summary>
        /// 主机映射的外网IP:端口
        /// </summary>
        public string LinkUrl { get; set; }
        /// <summary>
        /// 门禁接入类型：kafka、mqtt、ehome。
        /// </summary>
        public string LinkClient { get; set; }
        /// <summary>
        /// 当接入类型为kafka时，该字段代表需要订阅的kafka主题，
        /// 类型为mqtt时代表需要订阅的mqtt topic。
        /// </summary>
        public string SubscriptionTopic { get; set; }
        /// <summary>
        /// 发布topic，类型为mqtt时且需要发布消息时，该字段代表需要订阅的mqtt topic名称，默认为：“/OPEN/DOOR/###”。
        /// </summary>
        public string PublishTopic { get; set; }

        /// <summary>
        /// EHOME情况下该字段为EHOME侦听服务ip。
        /// </summary>
        public string ReceiveIP { get; set; }
        /// <summary>
        /// EHOME情况下该字段EHOME侦听服务port。
        /// </summary>
        public int ReceivePort { get; set; }

        /// <summary>
        /// 门禁索引编码
        /// </summary>
        public string IndexCode { get; set; }
        /// <summary>
        /// 当前门禁设备开/关状态
        /// </summary>
        public int OpenStatus { get; set; }
        /// <summary>
        /// 是否支持布防
        /// </summary>
        public int SupportDefence { get; set; }
        /// <summary>
        /// 布防状态
        /// </summary>
        public int DefenceStatus { get; set; }
        /// <summary>
        /// 是否支持密码开门
        /// </summary>
        public int SupportPassword { get; set; }
        /// <summary>
        /// 是否支持刷卡开门
        /// </summary>
        public int SupportCard { get; set; }
        /// <summary>
        /// 是否支持开门按钮开门
        /// </summary>
        public int SupportButton { get; set; }
        /// <summary>
        /// 是否支持人脸识别
        /// </summary>
        public int SupportFace { get; set; }
        /// <summary>
        /// 是否支持指纹开门
        /// </summary>
        public int SupportFinger { get; set; }
        /// <summary>
        /// 是否支持门禁常开常闭控制
        /// </summary>
        public int SupportNormallyControl { get; set; }
        /// <summary>
        /// 门禁状态
        /// </summary>
        public int Status { get; set; } = 1;
        /// <summary>
        /// 是否支持门禁开关控制
        /// </summary>
        public int SupportBasicControl { get; set; } = 1;
    }

    public class QueryDoorUserParam
    {
        /// <summary>
        /// 页码
        /// </summary>
        [Required]
        public int PageIndex { get; set; }
        /// <summary>
        /// 分页数
        /// </summary>
        [Required]
        public int PageSize { get; set; }
        /// <summary>
        /// 门禁编码
        /// </summary>
        [Required]
        public string Code { get; set; }
        /// <summary>
        /// 关键词
        /// </summary>
        public string KeyWord { get; set; }
    }

    /// <summary>
    /// DoorCode is a list, so several doors can be bound to one device in a single request; it has
    /// no initializer and may be null.
    /// </summary>
    public class BandDoorDeviceParam
    {
        /// <summary>
        /// 门禁编码
        /// </summary>
        public List<string> DoorCode { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        public string DeviceCode { get; set; }
    }

    public class SaveDoorUserParam
    {
        /// <summary>
        /// id
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 门禁编码
        /// </summary>
        public string DoorCode { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string OrganName { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public string Sex { get; set; }
        /// <summary>
        /// 手机号码
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// 身份证号码
        /// </summary>
        public string IdentityNo { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string Image { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNo { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 门禁角色
        /// </summary>
        public string Role { get; set; }
        /// <summary>
        /// 人员id
        /// </summary>
        public int SystemUserID { get; set; }
        /// <summary>
        /// 录入时间
        /// </summary>
        public DateTime InputTime { get; set; }
    }

    public class QueryDoorTreeParam
    {
        public string DeviceType { get; set; }
        public string KeyWord { get; set; }
    }
    public class QueryDoorNumParam
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        [Required]
        public string DeviceType { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        public string KeyWord { get; set; }
    }

    /// <summary>
    /// The camel-case names bind to request fields with the same spelling.
    /// </summary>
    public class ISCHostParam
    {
        /// <summary>
        /// 应用key
        /// </summary>
        [Required]
        public string appKey { get; set; }
        /// <summary>
        /// 应用密钥
        /// </summary>
        [Required]
        public string appSecret { get; set; }
        /// <summary>
        /// 安防监控平台ip:port
        /// </summary>
        [Required]
        public string host { get; set; }

        /// <summary>
        /// 资源权限索引，如果允许角色授权，则为角色编码，如果允许用户授权，则为用户编码。
        /// </summary>
        public string siteCode { get; set; }
    }

    /// <summary>
    /// This class redeclares siteCode with Required, which hides the optional base property; code
    /// that reads it through an ISCHostParam reference reads the base value instead.
    /// </summary>
    public class ISCControlParam:ISCHostParam
    {
        /// <summary>
        /// 门禁点唯一标识数组
        /// </summary>
        [Required]
        public List<string> doorIndexCodes { get; set; }
        /// <summary>
        /// 控制命令,0-"关门", 1-"开门", 2-"保持开", 3-"故障", 4-"外部开门"。
        /// </summary>
        [Required]
        public int controlType { get; set; }
        /// <summary>
        /// 资源权限索引，如果允许角色授权，则为角色编码，如果允许用户授权，则为用户编码。
        /// </summary>
        [Required]
        public string siteCode { get; set; }
    }
    /// <summary>
    /// ControlName is free text; the shown code does not fix its allowed values.
    /// </summary>
    public class DoorControlParam
    {
        /// <summary>
        /// 人员ID
        /// </summary>
        [Required]
        public int UserID { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        [Required]
        public string Code { get; set; }
        /// <summary>
        /// 控制名称
        /// </summary>
        [Required]
        public string ControlName { get; set; }
    }
    #endregion
}
