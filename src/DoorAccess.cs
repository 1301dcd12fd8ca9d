using System;
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class PersonTrackStaticsResult
    {
        /// <summary>
        /// 人员ID
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// 人员姓名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 人员所属部门
        /// </summary>
        public string OrganName { get; set; }
        /// <summary>
        /// 人员权限门禁个数
        /// </summary>
        public int DoorNum { get; set; }
        /// <summary>
        /// 环比上周门禁权限比率(%)
        /// </summary>
        public double TBDoorRate { get; set; }
        /// <summary>
        /// 同比上月门禁权限比率(%)
        /// </summary>
        public double HBDoorRate { get; set; }
        /// <summary>
        /// 访问次数
        /// </summary>
        public int VisitNum { get; set; }
        /// <summary>
        /// 环比上周次数比率(%)
        /// </summary>
        public double TBVisitRate { get; set; }
        /// <summary>
        /// 同比上月次数比率(%)
        /// </summary>
        public double HBVisitRate { get; set; }
    }
    /// <summary>
    /// VisitTime is a non-nullable DateTime, so a record with no time reads as DateTime.MinValue.
    /// </summary>
    public class PersonTrackRecordResult
    {
        /// <summary>
        /// 人员姓名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 到访时间
        /// </summary>
        public DateTime VisitTime { get; set; }
        /// <summary>
        /// 人员所属部门
        /// </summary>
        public string OrganName { get; set; }
        /// <summary>
        /// 供电所
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 到访地点
        /// </summary>
        public string Position { get; set; }
        /// <summary>
        /// 门禁
        /// </summary>
        public string DoorName { get; set; }
        /// <summary>
        /// 开门方式
        /// </summary>
        public string OpenWay { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNo { get; set; }
        /// <summary>
        /// 进出
        /// </summary>
        public string InOut { get; set; }
        /// <summary>
        /// 开门结果
        /// </summary>
        public string OpenResult { get; set; }
        /// <summary>
        /// 抓拍图片
        /// </summary>
        public string Snapshot { get; set; }
    }
    public class DoorControlResult
    {
        /// <summary>
        /// 门禁名称
        /// </summary>
        public string DoorName { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime OperateTime { get; set; }
        /// <summary>
        /// 操作人员
        /// </summary>
        public string OperateName { get; set; } 
        /// <summary>
        /// 操作动作
        /// </summary>
        public string OperateMotion { get; set; }
        /// <summary>
        /// 操作结果
        /// </summary>
        public string OperateResult { get; set; }
    }

    public class OrganNameResult
    {
        public string Name { get; set; }
    }
    #region 门禁实时监控
    public class UserInfoResult
    {
        /// <summary>
        /// 用户编码
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName { get; set; }
    }
    /// <summary>
    /// AlertFeedBackID is nullable, so null stands for an alert with no feedback yet.
    /// </summary>
    public class AlarmRealTimeResult
    {
        /// <summary>
        /// 站点编码
        /// </summary>
        public string StationCode { get; set; }
        /// <summary>
        /// 站点名称
        /// </summary>
        public string StationName { get; set; }
        /// <summary>
        /// 设备地址
        /// </summary>
        public string DeviceAddress { get; set; }
        /// <summary>
        /// 预警时间
        /// </summary>
        public string StartTime { get; set; }
        /// <summary>
        /// 预警级别
        /// </summary>
        public string AlertLevel { get; set; }
        /// <summary>
        /// 预警内容
        /// </summary>
        public string AlertMsg { get; set; }
        /// <summary>
        /// 反馈编号
        /// </summary>
        public int? AlertFeedBackID { get; set; }
    }

    /// <summary>
    /// Child and Log start as empty lists, so a device with no doors or no visits serializes empty
    /// arrays instead of null.
    /// </summary>
    public class DeviceInfoResult
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 简称
        /// </summary>
        public string SName { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string PT { get; set; }
        /// <summary>
        /// 是否关注
        /// </summary>
        public bool IsFocus { get; set; }
        /// <summary>
        /// 门禁状态
        /// </summary>
        public string DoorStatus { get; set; }
        /// <summary>
        /// 访问次数
        /// </summary>
        public int VisitNum { get; set; }
        /// <summary>
        ///门禁图片
        /// </summary>
        public string Picture { get; set; }
        /// <summary>
        /// 子集
        /// </summary>
        public List<DoorInfoResult> Child { get; set; } = new List<DoorInfoResult>();
        /// <summary>
        /// 通行记录
        /// </summary>
        public List<AccessRecordResult> Log { get; set; } = new List<AccessRecordResult>();
    }

    /// <summary>
    /// PCode ties each door to the Code of its parent DeviceInfoResult.
    /// </summary>
    public class DoorInfoResult
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 父级id
        /// </summary>
        public string PCode { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 门禁状态
        /// </summary>
        public string DoorStatus { get; set; }
        /// <summary>
        /// 布防状态
        /// </summary>
        public string BufangStatus { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string PT { get; set; }
        /// <summary>
        /// 访问次数
        /// </summary>
        public int VisitNum { get; set; }
    }

    public class AccessRecordResult
    {
        public string DeviceCode { get; set; }
        /// <summary>
        /// 人员姓名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 访问时间
        /// </summary>
        public DateTime VisitTime { get; set; }
        /// <summary>
        /// 开门方式
        /// </summary>
        public string OpenWay { get; set; }
    }

    public class DoorStatusResult
    {
        #region 门禁状态信息
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 门禁名称
        /// </summary>
        public string Name { get; set; }
        #endregion
        #region 通行状态信息
        public string TagName { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// dataModel starts as an empty list, so the traffic section is never null.
        /// </summary>
        public List<DataModelResult> dataModel { get; set; } = new List<DataModelResult>();
        #endregion
    }
    #endregion
}
