using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    public class SCADAAlertInfo
    {
        /// <summary>
        /// 公司编码（水司编码）
        /// </summary>
        public string? divisionID { get; set; }
        /// <summary>
        /// 出厂/地名
        /// </summary>
        public string? divisionName { get; set; }
        /// <summary>
        /// 站点编码
        /// </summary>
        public string? stationID { get; set; }

        /// <summary>
        /// 站点设备编码
        /// </summary>
        public string? deviceCode { get; set; }
        /// <summary>
        /// 站点名称
        /// </summary>
        public string? stationName { get; set; }
        /// <summary>
        /// 站点类型code
        /// </summary>
        public string? stationTypeID { get; set; }
        /// <summary>
        /// 站点类型 水位/压力/余氯/电量等
        /// </summary>
        public string? stationType { get; set; }
        /// <summary>
        /// 传感器ID
        /// </summary>
        public string? sensorID { get; set; }
        /// <summary>
        /// 传感器名称
        /// </summary>
        public string? sensorName { get; set; }

        /// <summary>
        /// 判断该数据为1类或2类数据
        /// （Begin为第一类数据，End为第二类数据）
        /// 第一类和第二类区分标准见总体方案
        /// </summary>
        public string? alertStatus { get; set; }

        /// <summary>
        /// Int, so a missing value binds as 0.
        /// </summary>
        public int alertProID { get; set; }

        public string? alertProName { get; set; }

        /// <summary>
        /// The alert fields from here to alertState are plain nullable strings with no fixed value
        /// set in this type.
        /// </summary>
        public string? alertDataKind { get; set; }

        public string? alertType { get; set; }

        public string? alertState { get; set; }

        /// <summary>
        /// 字典表为：传感器标准值
        /// </summary>
        public string? alertReferValue { get; set; }
        /// <summary>
        /// 报警值
        /// </summary>
        public string? alertValue { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string? unit { get; set; }
        /// <summary>
        /// 报警开始时间
        /// </summary>
        public string? startTime { get; set; }
        /// <summary>
        /// 报警结束时间
        /// </summary>
        public string? endTime { get; set; }

        /// <summary>
        /// 处理状态
        /// </summary>
        public string? alertOptStatus { get; set; }
        /// <summary>
        /// 预警处理意见
        /// </summary>
        public string? alertFeedBack { get; set; }
        /// <summary>
        /// 处理人
        /// </summary>
        public string? alertPerson { get; set; }
        /// <summary>
        /// 是否需要短信通知
        /// </summary>
        public string? alertNotify { get; set; }

        #region 插入页面,前端所需字段
        //报警等级
        public string? alertLevel { get; set; }
        //站点类型对应的传感器
        public string? sensorTypeName { get; set; }
        //isEnd
        public bool isEnd { get; set; }

        /// <summary>
        /// Feedback details for the front end; alertFeedBackTime is not marked nullable, unlike its
        /// siblings.
        /// </summary>
        public string? alertFeedBackID { get; set; }
        public string? alertFeedBackInfo { get; set; }
        public string? alertFeedBackMan { get; set; }
        /// <summary>
        /// Time kept as text, so parsing and format are left to producers and readers.
        /// </summary>
        public string alertFeedBackTime { get; set; }

        //stationIsAttention 是否收藏  这个字段SCADA系统应该没有，需要我们自己进行存储和返回
        public bool stationIsAttention { get; set; }

        //站点对象
        public string stationModule { get; set; }

        //预警描述
        public string alertDescription { get; set; }

        //前端 没用到该字段
        public string alertMsg { get; set; }
        #endregion
        /// <summary>
        /// 报警日志ID(唯一键值对)
        /// </summary>
        public string? alertlogID { get; set; }

        #region 事件定义日志
        /// <summary>
        /// 监控事件编码常日）
        /// </summary>
        public string? eventCode { get; set; }

        /// <summary>
        /// 监控恢复状态（true：监控事件已恢复,false：监控事件发生）
        /// </summary>
        public string? eventState { get; set; }
        #endregion

        #region 选择性（可选）使用
        /// <summary>
        /// 项目归属，自动订制值为"1"
        /// </summary>
        public string? autoOrder { get; set; }
        /// <summary>
        /// 坐标(暂未使用)
        /// </summary>
        public string? coordinate { get; set; }
        #endregion
    }
}
