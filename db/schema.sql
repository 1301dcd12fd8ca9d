-- SQL Server schema of the fixed tables the service layer uses (T-SQL, GO between batches).
-- The per-device-type tables (设备_台账_*, 数据_实时_*, 数据_历史_*, 数据_统计_* named in 配置_物联设备类型配置表)
-- are created per device type, not here.

-- A. SCADA core: stations, sensors, point tables
CREATE TABLE [SCADA_Station] (
    [Id] int IDENTITY(1,1) PRIMARY KEY,
    [Guid] nvarchar(50) NULL,
    [Name] nvarchar(100) NOT NULL,
    [PId] int NULL,
    [DivisionID] int NULL,
    [StationTypeID] int NULL,
    [StationNo] nvarchar(50) NULL,
    [MinScale] float NULL,
    [MaxScale] float NULL,
    [Address] nvarchar(200) NULL,
    [坐标位置] nvarchar(200) NULL,
    [ReadMode] nvarchar(50) NULL,
    [是否删除] int NULL,
    [AreaName] nvarchar(50) NULL,
    [FOPCServerName] nvarchar(50) NULL,
    [FPLCIP] nvarchar(50) NULL,
    [ShortName] nvarchar(50) NULL,
    [ControlType] nvarchar(50) NULL,
    [FOPCDeviceName] nvarchar(100) NULL,
    [录入时间] datetime NULL,
    [采集频度] nvarchar(20) NULL,
    [Code] nvarchar(100) NULL,
    [LedgerID] int NULL,
    [LedgerTable] nvarchar(100) NULL,
    [AddrSchemeID] int NULL,
    [在线判断方式] int NULL,
    [采集类型] nvarchar(16) NULL,
    [MQTT服务地址] nvarchar(32) NULL
)
GO

CREATE TABLE [SCADA_Sensor] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [Name] nvarchar(100) NULL,
    [ShortName] nvarchar(100) NULL,
    [StationID] int NULL,
    [SensorTypeID] int NULL,
    [PointAddressID] int NULL,
    [是否删除] int NULL,
    [采集频度] int NULL,
    [备注] nvarchar(255) NULL
)
GO

CREATE TABLE [SCADA_SensorType] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [Name] nvarchar(50) NOT NULL,
    [DecimalPoint] int NULL,
    [Unit] nvarchar(50) NULL,
    [Style] nvarchar(100) NULL,
    [Format] nvarchar(100) NULL,
    [ShortName] nvarchar(50) NULL,
    [备注] nvarchar(255) NULL,
    [DataKindID] int NULL,
    [指标类型] nvarchar(255) NULL
)
GO

CREATE TABLE [SCADA_SensorRealTime] (
    [SensorID] int PRIMARY KEY,
    [LastValue] float NULL
)
GO

CREATE TABLE [SCADA_SensorHistory] (
    [SensorID] int NULL,
    [PV] float NULL,
    [PT] datetime NULL
)
GO

CREATE TABLE [SCADA_StationAttention] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [StationID] int NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [SCADA_AlertHistory] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [SensorID] int NULL,
    [StartTime] datetime NULL,
    [EndTime] datetime NULL,
    [AlertFlag] int NULL,
    [FeedBack] nvarchar(1000) NULL,
    [FeedBackID] int NULL
)
GO

CREATE TABLE [SCADA_AlertValue] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [AlertID] int NULL,
    [ValueType] nvarchar(255) NULL
)
GO

CREATE TABLE [SCADA_AlertInfo] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [AlertName] nvarchar(100) NULL
)
GO

CREATE TABLE [SCADA_远程控制_控制权限配置表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [编码] nvarchar(200) NULL,
    [权限说明] nvarchar(500) NULL,
    [设备编码] nvarchar(100) NULL,
    [控制点位] nvarchar(50) NULL,
    [控制人员] int NULL,
    [控制角色] int NULL,
    [控制口令] nvarchar(100) NULL,
    [开启身份验证] int NULL,
    [是否启用] int NULL,
    [创建人] nvarchar(50) NULL,
    [创建时间] datetime NULL,
    [修改人] nvarchar(50) NULL,
    [修改时间] datetime NULL
)
GO

CREATE TABLE [SCADA_远程控制_远程控制操作日志] (
    [操作人] nvarchar(50) NULL,
    [操作时间] datetime NULL,
    [服务类型] nvarchar(50) NULL,
    [设备编码] nvarchar(100) NULL,
    [控制点位] nvarchar(100) NULL,
    [控制结果] nvarchar(50) NULL,
    [控制等待时间] int NULL,
    [初始状态] nvarchar(50) NULL,
    [目标状态] nvarchar(50) NULL,
    [实际状态] nvarchar(50) NULL,
    [设备类型名称] nvarchar(50) NULL,
    [服务返回信息] nvarchar(max) NULL
)
GO

CREATE TABLE [PointAddress] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [FVersion] nvarchar(150) NULL,
    [FName] nvarchar(50) NULL,
    [FStartAddress] nvarchar(50) NULL,
    [FAddressLength] int NULL,
    [FNote] nvarchar(150) NULL,
    [FCreateDate] datetime NULL,
    [FOrderBy] int NULL,
    [FIsDelete] int NULL,
    [FUpdUser] int NULL,
    [FUpdDate] datetime NULL,
    [FDelUser] int NULL,
    [FDelDate] datetime NULL,
    [FCreateUser] nvarchar(50) NULL,
    [FType] nvarchar(10) NULL,
    [FIsBaseScheme] int NULL,
    [脚本启用] int NULL,
    [脚本语言] nvarchar(20) NULL,
    [脚本内容] nvarchar(max) NULL,
    [分组名称] nvarchar(50) NULL,
    [转存周期] int NULL
)
GO

CREATE TABLE [PointAddressEntry] (
    [Id] int IDENTITY(1,1) PRIMARY KEY,
    [版本id] int NULL,
    [点明细id] int NULL,
    [数据源地址] nvarchar(50) NULL,
    [偏移地址] nvarchar(50) NULL,
    [数据类型] nvarchar(50) NULL,
    [数据长度] int NULL,
    [是否激活] int NULL,
    [是否归档] int NULL,
    [是否写入] int NULL,
    [倍率] float NULL,
    [创建人] nvarchar(50) NULL,
    [创建时间] datetime NULL,
    [值描述] nvarchar(200) NULL,
    [备注] nvarchar(200) NULL,
    [名称] nvarchar(255) NULL,
    [传感器类型id] int NULL,
    [偏差] float NULL,
    [脚本启用] int NULL,
    [脚本语言] nvarchar(255) NULL,
    [脚本内容] nvarchar(max) NULL,
    [点来源] nvarchar(50) NULL,
    [阀值上限] float NULL,
    [阀值下限] float NULL,
    [录入时间] datetime NULL,
    [是否删除] int NULL,
    [指标类型] nvarchar(20) NULL,
    [数据源集] nvarchar(500) NULL,
    [巡检分组] nvarchar(255) NULL,
    [控制脚本] nvarchar(max) NULL,
    [排序] int NULL,
    [是否存储周期累加] int NULL,
    [控制启用] int NULL,
    [父标签名称] nvarchar(50) NULL,
    [表格显示] int NULL,
    [是否缩放] int NULL,
    [原始高] float NULL,
    [原始低] float NULL,
    [缩放高] float NULL,
    [缩放低] float NULL,
    [Plc地址] nvarchar(50) NULL,
    [写入倍率] float NULL,
    [是否存储上一次值] int NULL,
    [点位分组ID] int NULL,
    [是否属性点] int NULL,
    [状态指标] nvarchar(255) NULL,
    [sort] int NULL
)
GO

-- B. Alarm
CREATE TABLE [SCADA_AlertFeedBack] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [反馈人] nvarchar(100) NULL,
    [反馈时间] datetime NULL,
    [反馈内容] nvarchar(1000) NULL
)
GO

CREATE TABLE [报警_方案配置表] (
    [Id] int IDENTITY(1,1) PRIMARY KEY,
    [方案名称] nvarchar(50) NULL,
    [设备类型] nvarchar(20) NULL,
    [方案类型] nvarchar(50) NULL,
    [报警类型] nvarchar(10) NULL,
    [组合规则] nvarchar(10) NULL,
    [推送方式] nvarchar(50) NULL,
    [推送人] nvarchar(200) NULL,
    [是否启用] int NULL,
    [是否弹窗] int NULL,
    [是否视频弹窗] int NULL,
    [推送组] nvarchar(500) NULL,
    [智能工单] nvarchar(20) NULL,
    [是否删除] int NULL,
    [延迟报警] int NULL,
    [创建人] nvarchar(50) NULL,
    [报警事件表] nvarchar(100) NULL,
    [事件类型] nvarchar(100) NULL,
    [是否为故障] int NULL DEFAULT 0,
    [防范建议] nvarchar(1000) NULL,
    [自定义报警内容] nvarchar(1000) NULL,
    [自动转工单] int NULL DEFAULT 0
)
GO

CREATE TABLE [报警_设备类型配置表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [方案ID] int NULL,
    [标签名] nvarchar(100) NULL,
    [报警等级] int NULL,
    [生效开始日期] datetime NULL,
    [生效结束日期] datetime NULL,
    [生效开始时间段] nvarchar(20) NULL,
    [生效结束时间段] nvarchar(20) NULL,
    [取值方式] nvarchar(20) NULL,
    [报警低限] float NULL,
    [报警高限] float NULL,
    [报警低低限] float NULL,
    [报警高高限] float NULL,
    [固定报警值] float NULL,
    [是否删除] int NULL,
    [强制结束] int NULL DEFAULT 0,
    [自定义报警内容] nvarchar(1000) NULL
)
GO

CREATE TABLE [报警_地址方案配置表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [方案ID] int NULL,
    [PointAddressEntryID] int NULL,
    [报警等级] int NULL,
    [生效开始日期] datetime NULL,
    [生效结束日期] datetime NULL,
    [生效开始时间段] nvarchar(20) NULL,
    [生效结束时间段] nvarchar(20) NULL,
    [取值方式] nvarchar(20) NULL,
    [报警低限] float NULL,
    [报警高限] float NULL,
    [报警低低限] float NULL,
    [报警高高限] float NULL,
    [固定报警值] float NULL,
    [是否删除] int NULL,
    [强制结束] int NULL DEFAULT 0,
    [自定义报警内容] nvarchar(1000) NULL
)
GO

CREATE TABLE [报警_传感器配置表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [方案ID] int NULL,
    [sensorID] int NULL,
    [报警等级] int NULL,
    [生效开始日期] datetime NULL,
    [生效结束日期] datetime NULL,
    [生效开始时间段] nvarchar(20) NULL,
    [生效结束时间段] nvarchar(20) NULL,
    [取值方式] nvarchar(20) NULL,
    [报警低限] float NULL,
    [报警高限] float NULL,
    [报警低低限] float NULL,
    [报警高高限] float NULL,
    [固定报警值] float NULL,
    [是否删除] int NULL,
    [强制结束] int NULL DEFAULT 0,
    [自定义报警内容] nvarchar(1000) NULL
)
GO

CREATE TABLE [报警_记录表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [方案ID] int NULL,
    [配置ID] int NULL,
    [Code] nvarchar(100) NULL,
    [SensorID] int NULL,
    [开始时间] datetime NULL,
    [结束时间] datetime NULL,
    [报警值] nvarchar(50) NULL,
    [报警内容] nvarchar(255) NULL,
    [反馈ID] int NULL,
    [备注] nvarchar(255) NULL,
    [报警限值] nvarchar(50) NULL,
    [报警等级] int NULL,
    [报警规则] nvarchar(255) NULL,
    [是否删除] int NULL,
    [IsTransWorkOrder] int NULL,
    [故障原因] nvarchar(255) NULL,
    [报警反馈] nvarchar(1000) NULL,
    [反馈时间] datetime NULL
)
GO

CREATE TABLE [报警_记录表_实时表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [方案ID] int NULL,
    [配置ID] int NULL,
    [Code] nvarchar(100) NULL,
    [SensorID] int NULL,
    [开始时间] datetime NULL,
    [结束时间] datetime NULL,
    [报警值] nvarchar(50) NULL,
    [报警内容] nvarchar(255) NULL,
    [反馈ID] int NULL,
    [备注] nvarchar(255) NULL,
    [报警限值] nvarchar(50) NULL,
    [报警等级] int NULL,
    [报警规则] nvarchar(255) NULL,
    [是否删除] int NULL,
    [IsTransWorkOrder] int NULL
)
GO

-- C. Device-type and monitor configuration
CREATE TABLE [配置_物联设备类型配置表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [设备类型] nvarchar(50) NULL,
    [父类型名称] nvarchar(50) NULL,
    [分组名称] nvarchar(50) NULL,
    [台账表名] nvarchar(100) NULL,
    [实时数据表名] nvarchar(100) NULL,
    [历史数据表名] nvarchar(100) NULL,
    [统计数据表名] nvarchar(100) NULL,
    [地址方案名] nvarchar(100) NULL,
    [采集频率] int NULL,
    [存储频率] int NULL,
    [历史数据存储配置] float NULL,
    [SN码前缀] nvarchar(50) NULL
)
GO

CREATE TABLE [配置_设备监控模型配置表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [设备类型] nvarchar(50) NULL,
    [设备类型简称] nvarchar(20) NULL,
    [配置规则] nvarchar(20) NULL,
    [生效条件] nvarchar(50) NULL,
    [设备图例] nvarchar(100) NULL,
    [卡片指标] nvarchar(100) NULL,
    [卡片重点指标] nvarchar(100) NULL,
    [列表指标] nvarchar(300) NULL,
    [表格指标] nvarchar(500) NULL,
    [单指标tip指标] nvarchar(50) NULL,
    [大tip指标] nvarchar(100) NULL,
    [画板名称] nvarchar(20) NULL,
    [画板设备类型] nvarchar(500) NULL,
    [画板参数] nvarchar(500) NULL,
    [详情指标] nvarchar(max) NULL,
    [卡片模板] nvarchar(100) NULL,
    [详情模板] nvarchar(max) NULL,
    [排序字段] nvarchar(100) NULL,
    [历史曲线指标] nvarchar(100) NULL,
    [详情模板2] nvarchar(max) NULL,
    [数据展示方式] nvarchar(50) NULL
)
GO

CREATE TABLE [配置_设备指标配置表] (
    [Id] int IDENTITY(1,1) PRIMARY KEY,
    [设备类型] nvarchar(50) NULL,
    [业务指标] nvarchar(100) NULL,
    [指标名称] nvarchar(100) NULL
)
GO

CREATE TABLE [配置_设备类型业务定义表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [业务名称] nvarchar(100) NULL,
    [所属产品] nvarchar(100) NULL,
    [业务设备类型] nvarchar(50) NULL,
    [实际设备类型] nvarchar(50) NULL,
    [业务指标] nvarchar(1000) NULL,
    [是否启用] int NULL
)
GO

CREATE TABLE [配置_点表分组配置表] (
    [Id] int IDENTITY(1,1) PRIMARY KEY,
    [分组名称] nvarchar(50) NULL,
    [分组排序] int NULL,
    [分组说明] nvarchar(200) NULL
)
GO

CREATE TABLE [配置_视频信息表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [设备编码] nvarchar(100) NULL,
    [通道ID] nvarchar(100) NULL,
    [是否删除] int NULL
)
GO

CREATE TABLE [配置_用户菜单表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [菜单Id] nvarchar(100) NULL,
    [用户Id] int NULL,
    [背景色] nvarchar(50) NULL,
    [序号] int NULL
)
GO

CREATE TABLE [配置_系统信息表] (
    [配置项名称] nvarchar(100) PRIMARY KEY,
    [配置项值] nvarchar(500) NULL,
    [是否启用] int NULL
)
GO

CREATE TABLE [SYSDATADICTIONARY] (
    [NODEID] int IDENTITY(1,1) PRIMARY KEY,
    [NODENAME] nvarchar(100) NULL,
    [NODEVALUE] nvarchar(1000) NULL,
    [PARENTID] int NULL
)
GO

-- D. Users, organisations, permissions
CREATE TABLE [FLOW_USERS] (
    [用户ID] int IDENTITY(1,1) PRIMARY KEY,
    [名称] nvarchar(50) NULL,
    [工号] nvarchar(50) NULL,
    [EMAIL] nvarchar(100) NULL,
    [wxid] nvarchar(100) NULL,
    [ddid] nvarchar(100) NULL,
    [mark] nvarchar(255) NULL,
    [UserImge] nvarchar(255) NULL,
    [phone] nvarchar(50) NULL,
    [state] int NULL
)
GO

CREATE TABLE [FLOW_GROUPS] (
    [机构ID] int IDENTITY(1,1) PRIMARY KEY,
    [名称] nvarchar(100) NULL,
    [类型] int NULL,
    [编码] nvarchar(100) NULL,
    [描述] nvarchar(255) NULL,
    [级别] int NULL,
    [备注] nvarchar(255) NULL,
    [PASSWORD] nvarchar(100) NULL,
    [INDEXORDER] int NULL,
    [行政区划] nvarchar(100) NULL,
    [主管人] int NULL,
    [城市] nvarchar(100) NULL,
    [ECODE] nvarchar(100) NULL,
    [VISIBLE] nvarchar(50) NULL,
    [功能访问规则] nvarchar(max) NULL,
    [数据访问规则] nvarchar(max) NULL
)
GO

CREATE TABLE [FLOW_USER_ROLE] (
    [用户ID] int NOT NULL,
    [机构ID] int NOT NULL,
    PRIMARY KEY ([用户ID], [机构ID])
)
GO

CREATE TABLE [FLOW_USER_Device] (
    [DeviceCode] nvarchar(100) NULL,
    [StationId] int NULL,
    [UserId] int NULL
)
GO

CREATE TABLE [配置_设备分组关系表] (
    [设备编码] nvarchar(100) NULL,
    [机构ID] int NULL
)
GO

CREATE TABLE [配置_设备用户关系表] (
    [设备编码] nvarchar(100) NULL,
    [用户ID] int NULL
)
GO

CREATE TABLE [配置_设备类型权限关系表] (
    [设备类型] nvarchar(100) NULL,
    [机构ID] int NULL,
    [用户ID] int NULL
)
GO

-- E. Work orders, maintenance, logs
CREATE TABLE [配置_巡维保计划模板表] (
    [业务名称] nvarchar(100) NULL,
    [业务类型] nvarchar(50) NULL
)
GO

CREATE TABLE [工单表字段配置表] (
    [Id] bigint IDENTITY(1,1) PRIMARY KEY,
    [表名] nvarchar(100) NULL,
    [字段名] nvarchar(100) NULL,
    [别名] nvarchar(100) NULL,
    [界面分组] nvarchar(100) NULL,
    [类型] nvarchar(50) NULL,
    [形态] nvarchar(50) NULL,
    [单位] nvarchar(50) NULL,
    [配置信息] nvarchar(max) NULL,
    [预设值] nvarchar(255) NULL,
    [横跨距] int NULL,
    [纵跨距] int NULL,
    [只读] int NULL,
    [验证规则] nvarchar(255) NULL,
    [可否补正] int NULL,
    [显示顺序] int NULL,
    [同步到事件] int NULL,
    [触发异常值] nvarchar(255) NULL,
    [触发事件] nvarchar(100) NULL,
    [触发事件字段集] nvarchar(max) NULL
)
GO

CREATE TABLE [工单事件配置表] (
    [事件名称] nvarchar(100) NULL,
    [事件主表] nvarchar(100) NULL,
    [业务类型] nvarchar(50) NULL
)
GO

CREATE TABLE [工单台账模型配置表] (
    [Id] bigint IDENTITY(1,1) PRIMARY KEY,
    [业务类型] nvarchar(50) NULL,
    [台账名称] nvarchar(100) NULL,
    [台账表名] nvarchar(100) NULL,
    [台账字段集] nvarchar(max) NULL,
    [台账添加字段集] nvarchar(max) NULL,
    [台账编辑字段集] nvarchar(max) NULL,
    [前端显示字段集] nvarchar(max) NULL,
    [手持显示字段集] nvarchar(max) NULL,
    [接口配置] nvarchar(max) NULL,
    [顺序] int NULL,
    [检索字段集] nvarchar(max) NULL,
    [台账类型] nvarchar(50) NULL,
    [父台账名称] nvarchar(100) NULL,
    [Gis图层] nvarchar(100) NULL,
    [业务反馈名称] nvarchar(100) NULL,
    [Scada反馈名称] nvarchar(100) NULL,
    [设备图标] nvarchar(255) NULL,
    [是否删除] int NULL
)
GO

CREATE TABLE [设备_巡维保任务表] (
    [设备编码] nvarchar(100) NULL,
    [模板名称] nvarchar(100) NULL,
    [任务状态] nvarchar(20) NULL,
    [完成时间] datetime NULL,
    [结束时间] datetime NULL
)
GO

CREATE TABLE [设备_日志表] (
    [设备编码] nvarchar(100) NULL,
    [操作人] nvarchar(50) NULL,
    [操作时间] datetime NULL,
    [描述] nvarchar(1000) NULL,
    [操作类型] nvarchar(50) NULL
)
GO

-- F. Triggers, statistics configuration, corrections, prediction
CREATE TABLE [数据_触发_配置表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [设备类型名] nvarchar(50) NULL,
    [触发数据源] nvarchar(100) NULL,
    [触发类型] int NULL,
    [数据表名] nvarchar(100) NULL,
    [触发器名称] nvarchar(100) NULL
)
GO

CREATE TABLE [数据_触发_指标表] (
    [触发配置类型] int NULL,
    [指标名称] nvarchar(100) NULL
)
GO

CREATE TABLE [数据_触发_数据表] (
    [设备编码] nvarchar(100) NULL,
    [触发器配置ID] int NULL,
    [指标名称] nvarchar(100) NULL,
    [实时值] float NULL,
    [开始时间] datetime NULL,
    [结束时间] datetime NULL,
    [持续时长] int NULL,
    [起始状态] int NULL
)
GO

CREATE TABLE [数据_触发_通知表] (
    [触发配置ID] int NULL,
    [推送人] nvarchar(500) NULL,
    [指标值描述] nvarchar(500) NULL
)
GO

CREATE TABLE [数据_统计_配置表] (
    [设备类型名] nvarchar(50) NULL,
    [数据源集] nvarchar(1000) NULL,
    [字段集] nvarchar(1000) NULL
)
GO

CREATE TABLE [数据_纠错操作记录表] (
    [设备编码] nvarchar(100) NULL,
    [指标名称] nvarchar(100) NULL,
    [操作类型] nvarchar(50) NULL,
    [操作说明] nvarchar(500) NULL,
    [操作人] nvarchar(50) NULL,
    [修改前值] nvarchar(100) NULL,
    [修改后值] nvarchar(100) NULL,
    [采集时间] nvarchar(50) NULL,
    [录入时间] nvarchar(50) NULL
)
GO

CREATE TABLE [AI_数据_预测历史] (
    [设备编码] nvarchar(100) NULL,
    [指标名称] nvarchar(100) NULL,
    [预测类型] nvarchar(20) NULL,
    [预测时间] datetime NULL,
    [预测值] float NULL,
    [预测周期] nvarchar(10) NULL
)
GO

-- G. Source water: fixed tables beside the per-device-type families
CREATE TABLE [数据_统计_水源井水位] (
    [设备编码] nvarchar(100) NULL,
    [统计时间] nvarchar(10) NULL,
    [静水位] float NULL,
    [动水位] float NULL,
    [水位降深] float NULL
)
GO

CREATE TABLE [监控_原水_取水许可台账表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [起始时间] datetime NULL,
    [终止时间] datetime NULL,
    [水源井编码] nvarchar(100) NULL,
    [取水点名称] nvarchar(100) NULL,
    [水厂编码] nvarchar(100) NULL,
    [许可证] nvarchar(100) NULL,
    [许可吨数] float NULL,
    [备注] nvarchar(255) NULL,
    [录入时间] datetime NULL,
    [是否删除] int NULL
)
GO

-- H. Patrol
CREATE TABLE [巡检_方案配置表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [方案名称] nvarchar(100) NULL,
    [设备类型] nvarchar(50) NULL,
    [方案类型] nvarchar(50) NULL,
    [开始时间] datetime NULL,
    [结束时间] datetime NULL,
    [巡检周期] int NULL,
    [周期单位] nvarchar(20) NULL,
    [推送方式] nvarchar(50) NULL,
    [推送人] nvarchar(500) NULL,
    [推送组] nvarchar(500) NULL,
    [是否启用] int NULL,
    [创建人] int NULL,
    [创建时间] datetime NULL,
    [是否删除] int NULL
)
GO

CREATE TABLE [巡检_设备类型配置表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [方案ID] int NULL,
    [标签名] nvarchar(100) NULL,
    [取值类型] nvarchar(50) NULL,
    [低限] float NULL,
    [高限] float NULL,
    [正常值] nvarchar(100) NULL,
    [是否删除] int NULL
)
GO

CREATE TABLE [巡检_地址方案配置表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [方案ID] int NULL,
    [pointAddressEntryID] int NULL,
    [取值类型] nvarchar(50) NULL,
    [低限] float NULL,
    [高限] float NULL,
    [正常值] nvarchar(100) NULL,
    [是否删除] int NULL
)
GO

CREATE TABLE [巡检_传感器配置表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [方案ID] int NULL,
    [sensorID] int NULL,
    [取值类型] nvarchar(50) NULL,
    [低限] float NULL,
    [高限] float NULL,
    [正常值] nvarchar(100) NULL,
    [是否删除] int NULL
)
GO

CREATE TABLE [巡检_记录表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [方案ID] int NULL,
    [SensorID] int NULL,
    [配置ID] int NULL,
    [Code] nvarchar(100) NULL,
    [值] nvarchar(100) NULL,
    [结果] int NULL,
    [记录时间] datetime NULL
)
GO

CREATE TABLE [巡检_作业日志表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [方案ID] int NULL,
    [下次执行时间] datetime NULL,
    [最新执行时间] datetime NULL,
    [总数] int NULL,
    [异常数] int NULL,
    [正常数] int NULL,
    [是否自动] int NULL,
    [备注] nvarchar(255) NULL,
    [录入时间] datetime NULL
)
GO

-- I. Notices, knowledge base, system
CREATE TABLE [台账_通知公告] (
    [Id] int IDENTITY(1,1) PRIMARY KEY,
    [标题] nvarchar(255) NULL,
    [内容] nvarchar(max) NULL,
    [是否删除] int NULL
)
GO

CREATE TABLE [通知公告记录表] (
    [公告Id] int NULL,
    [用户Id] int NULL,
    [已读] int NULL
)
GO

CREATE TABLE [台账_专家知识库] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [类型] nvarchar(50) NULL,
    [标题] nvarchar(255) NULL,
    [详情] nvarchar(max) NULL,
    [指标名称] nvarchar(1000) NULL,
    [是否删除] int NULL
)
GO

CREATE TABLE [系统_数据库] (
    [static_date] datetime NULL,
    [static_time] nvarchar(50) NULL,
    [database_size] decimal(18,4) NULL
)
GO

-- J. Security: video and door access
CREATE TABLE [安防_视频设备挂接表] (
    [ID] nvarchar(50) PRIMARY KEY,
    [设备类型] nvarchar(50) NULL,
    [设备编码] nvarchar(50) NULL,
    [VMSID] nvarchar(100) NULL,
    [门禁编码] nvarchar(50) NULL,
    [录入时间] datetime NULL,
    [是否删除] int NULL
)
GO

CREATE TABLE [安防_视频关注表] (
    [ID] nvarchar(32) PRIMARY KEY,
    [用户ID] int NULL,
    [VMSID] nvarchar(100) NULL
)
GO

CREATE TABLE [安防_门禁设备表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [编码] nvarchar(50) NULL,
    [父设备编码] nvarchar(50) NULL,
    [设备名称] nvarchar(50) NULL,
    [序列号] nvarchar(100) NULL,
    [设备类型] nvarchar(50) NULL,
    [门禁品牌] nvarchar(50) NULL,
    [设备型号] nvarchar(100) NULL,
    [接入协议] nvarchar(50) NULL,
    [门禁IP] nvarchar(50) NULL,
    [门禁端口] int NULL,
    [用户名] nvarchar(100) NULL,
    [密码] nvarchar(100) NULL,
    [订阅主题] nvarchar(255) NULL,
    [发布主题] nvarchar(255) NULL,
    [平台地址] nvarchar(50) NULL,
    [连接Url] nvarchar(255) NULL,
    [连接ClientID] nvarchar(255) NULL,
    [接收端IP] nvarchar(50) NULL,
    [接收端Port] int NULL,
    [IndexCode] nvarchar(100) NULL,
    [录入时间] datetime NULL,
    [状态] int NULL,
    [在线判断方式] int NULL,
    [开关状态] int NULL,
    [支持布防] int NULL,
    [布防状态] int NULL,
    [支持开关门控制] int NULL,
    [支持密码开门] int NULL,
    [支持刷卡开门] int NULL,
    [支持按钮开门] int NULL,
    [支持人脸开门] int NULL,
    [支持指纹开门] int NULL,
    [支持常开常关控制] int NULL,
    [是否删除] int NULL
)
GO

-- L. Water quality
CREATE TABLE [水质采样方案配置表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [方案编码] nvarchar(50) NULL,
    [方案名称] nvarchar(100) NOT NULL,
    [适用范围] nvarchar(255) NULL,
    [是否删除] bit NOT NULL,
    [录入时间] datetime NOT NULL
)
GO

CREATE TABLE [水质化验指标明细表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [方案编码] nvarchar(50) NULL,
    [指标名称] nvarchar(100) NULL,
    [指标单位] nvarchar(50) NULL,
    [指标大类] nvarchar(100) NULL,
    [指标类别] nvarchar(100) NULL,
    [低限] float NULL,
    [高限] float NULL,
    [高限符号] nvarchar(20) NULL,
    [低限符号] nvarchar(20) NULL,
    [标准值] nvarchar(100) NULL,
    [标准要求] nvarchar(500) NULL,
    [取值类型] nvarchar(50) NULL,
    [排序] int NULL,
    [是否删除] bit NOT NULL,
    [录入时间] datetime NOT NULL
)
GO

CREATE TABLE [水质标准表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [编码] int NULL,
    [标准名称] nvarchar(100) NULL,
    [指标名称] nvarchar(100) NULL,
    [指标单位] nvarchar(50) NULL,
    [指标大类] nvarchar(100) NULL,
    [指标类别] nvarchar(100) NULL,
    [低限] float NULL,
    [高限] float NULL,
    [高限符号] nvarchar(20) NULL,
    [低限符号] nvarchar(20) NULL,
    [标准值] nvarchar(100) NULL,
    [化验结果符号] nvarchar(20) NULL,
    [取值类型] nvarchar(50) NULL,
    [标准要求] nvarchar(500) NULL,
    [是否删除] bit NOT NULL,
    [录入时间] datetime NOT NULL
)
GO

CREATE TABLE [水质报告模板表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [模板名称] nvarchar(100) NOT NULL,
    [预览路径] nvarchar(500) NOT NULL,
    [模板路径] nvarchar(500) NULL,
    [模板类型] nvarchar(50) NULL,
    [默认值] nvarchar(500) NULL,
    [是否删除] bit NOT NULL,
    [录入时间] datetime NOT NULL
)
GO

CREATE TABLE [水质报告模板参数表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [模板ID] int NOT NULL,
    [参数名] nvarchar(100) NULL,
    [变量名] nvarchar(100) NULL,
    [形态] nvarchar(50) NULL,
    [赋值类型] nvarchar(50) NULL,
    [默认值] nvarchar(500) NULL,
    [说明] nvarchar(500) NULL,
    [是否删除] bit NOT NULL,
    [录入时间] datetime NOT NULL
)
GO

CREATE TABLE [水质化验报告参数配置] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [模板ID] int NOT NULL,
    [方案ID] int NOT NULL,
    [参数名] nvarchar(100) NOT NULL,
    [值] nvarchar(500) NULL,
    [参数名称] nvarchar(100) NULL,
    [变量名] nvarchar(100) NULL,
    [形态] nvarchar(50) NULL,
    [赋值类型] nvarchar(50) NULL,
    [说明] nvarchar(500) NULL,
    [是否删除] bit NOT NULL,
    [录入时间] datetime NOT NULL
)
GO

CREATE TABLE [水质采样点台账表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [编码] int NULL,
    [采样点名称] nvarchar(100) NULL,
    [采样点类型] nvarchar(50) NULL,
    [采样点坐标] nvarchar(200) NULL,
    [设备编码] nvarchar(100) NULL,
    [是否评价] nvarchar(255) NULL,
    [所属站点] nvarchar(50) NULL,
    [是否删除] bit NOT NULL,
    [录入时间] datetime NOT NULL
)
GO

CREATE TABLE [水质采样记录表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [采样编码] nvarchar(100) NULL,
    [采样样品编码] nvarchar(100) NULL,
    [业务类型] nvarchar(50) NULL,
    [业务名称] nvarchar(100) NULL,
    [采样点ID] int NOT NULL,
    [检测单位] nvarchar(100) NULL,
    [采样员] nvarchar(50) NULL,
    [化验人] nvarchar(50) NULL,
    [采样时间] datetime NULL,
    [化验时间] datetime NULL,
    [化验结果] int NULL,
    [采样方案ID] int NOT NULL,
    [附件路径] nvarchar(500) NULL,
    [是否已化验] int NULL,
    [是否审核] int NULL,
    [是否删除] bit NOT NULL,
    [录入时间] datetime NOT NULL
)
GO

CREATE TABLE [水质采样化验结果表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [采样编码] nvarchar(100) NULL,
    [化验结论] int NULL,
    [指标名称] nvarchar(100) NULL,
    [化验结果] nvarchar(50) NULL,
    [指标ID] int NULL,
    [化验结果数值] float NULL,
    [是否删除] bit NOT NULL,
    [录入时间] datetime NOT NULL
)
GO

CREATE TABLE [监控_原水_水质化验报告表] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [采样类型] nvarchar(50) NULL,
    [采样地点] nvarchar(200) NULL,
    [报告编码] nvarchar(100) NULL,
    [报告名称] nvarchar(200) NULL,
    [检测单位] nvarchar(100) NULL,
    [检测结果] nvarchar(255) NULL,
    [报告文件] nvarchar(500) NULL,
    [检测月份] nvarchar(20) NULL,
    [是否删除] bit NOT NULL,
    [录入时间] datetime NOT NULL
)
GO
