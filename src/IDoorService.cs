using Panda.Common;
using Panda.Monitor.ApplicationCore.PandaAcs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Door access service covering person tracks, door status, logs and door control. It also
    /// reaches the Hikvision ISC and SDK platforms and the EZVIZ cloud.
    /// </summary>
    public interface IDoorService : IScopedAutoDIable
    {
        /// <summary>
        /// 人员轨迹统计
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<PagedList<PersonTrackStaticsResult>> GetPersonTrackStaticsList(QueryPersonTrackParam param);

        /// <summary>
        /// 人员轨迹记录
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<List<PersonTrackRecordResult>> GetPersonTrackRecord(QueryPersonTrackRecordParam param);

        /// <summary>
        /// 门禁设备组织机构
        /// </summary>
        /// <returns></returns>
        Task<List<OrganNameResult>> GetMenJinOrganName();

        /// <summary>
        /// 门禁设备人员信息
        /// </summary>
        /// <returns></returns>
        Task<List<UserInfoResult>> GetMenJinUserInfoResult();

        /// <summary>
        /// 设备统计
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<DeviceTotal> DoorStatisAnalysis(QueryStaticsParam param);

        /// <summary>
        /// 报警等级分布
        /// </summary>
        /// <param name="deviceCodes"></param>
        /// <returns></returns>
        Task<List<ValueName>> GetDoorAlarmRealLevelInfo(List<string> deviceCodes);

        /// <summary>
        /// 实时报警列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<PagedList<AlarmRealTimeResult>> GetDoorAlarmListRealTime(AlarmRealTimeParam param);

        /// <summary>
        /// 门禁设备状态
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<PagedList<DeviceInfoResult>> GetDoorRealInfo(DeviceRealInfoParam param);

        /// <summary>
        /// Alternate door status query that takes the same parameter and result types as
        /// GetDoorRealInfo.
        /// </summary>
        Task<PagedList<DeviceInfoResult>> GetDoorRealInfoNew(DeviceRealInfoParam param);

        /// <summary>
        /// 获取门状态
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<List<DoorStatusResult>> GetDoorStatusData(DoorStatusParam param);

        /// <summary>
        /// 获取门禁详情信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<List<DoorInfoResult>> GetDoorInfoByCode(CodeParam param);

        /// <summary>
        /// 获取门禁日志
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<PagedList<PersonTrackRecordResult>> GetDoorAccessLog(QueryRecodeParam param);

        /// <summary>
        /// 获取门禁操作日志
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<PagedList<DoorControlResult>> GetDoorControlLog(QueryRecodeParam param);

        /// <summary>
        /// 根据Code获取Name
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        Task<List<CodeNameResult>> GetDoorListByCode(string Code);

        /// <summary>
        /// 获取门禁设备列表信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<PagedList<DoorListResult>> GetDoorInfoList(QueryDoorInfoParam param);

        /// <summary>
        /// 根据门禁Code获取门禁信息
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<DoorDetailResult> GetDoorDetailByCode(string code);

        /// <summary>
        /// 保存门禁信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task SaveDoorInfo(SaveDoorInfoParam param);

        /// <summary>
        /// 批量更新门禁信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task MultiSaveDoorInfo(List<SaveDoorInfoParam> param);

        /// <summary>
        /// 删除门禁信息
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        Task DeleteDoorByCode(string code);

        /// <summary>
        /// 根据Code获取门禁管理人员
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<PagedList<DoorUserResult>> GetDoorUserByCode(QueryDoorUserParam param);

        /// <summary>
        /// 绑定门禁设备
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task BandDoorDevice(BandDoorDeviceParam param);

        /// <summary>
        /// 解绑门禁设备
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task DeleteDeviceDoorBand(BandDoorDeviceParam param);

        /// <summary>
        /// 保存门禁人员信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task SaveDoorUser(SaveDoorUserParam param);

        /// <summary>
        /// 删除门禁人员信息
        /// </summary>
        /// <param name="codes"></param>
        /// <returns></returns>
        Task DeleteDoorUserByCodes(string codes);

        /// <summary>
        /// 门禁树信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<List<DoorTreeResult>> GetDoorTree(QueryDoorTreeParam param);

        /// <summary>
        /// 不同厂商门禁数统计
        /// </summary>
        /// <returns></returns>
        Task<DoorBrandResult> GetBoorBrandStatic(QueryStaticsParam param);

        /// <summary>
        /// 不同厂商各单位分布
        /// </summary>
        /// <returns></returns>
        Task<List<DoorNumResult>> GetDoorNumList(QueryDoorNumParam param);

        /// <param name="Code"></param>
        /// <returns></returns>
        Task<DoorAbilityResult> GetDoorAbilityAsync(string Code);

        /// <summary>
        /// 获取海康通行记录
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<List<HKISC_AccessListResult>> GetHKISCAccessList(ISCHostParam param);

        /// <summary>
        /// 门禁操作
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task ControlDoorAsync(DoorControlParam param);

        /// <summary>
        /// 平台data库同步门禁硬件平台
        /// </summary>
        /// <returns></returns>
        Task<string> SyncDoorPerson();

        /// <summary>
        /// 海康ISCOpenERP平台，查询门禁设备信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<List<ISCDeviceInfo>> GetISCDeviceList(ISCHostParam param);

        /// <summary>
        /// 海康ISCOpenERP平台，查询门禁值信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<List<ISCDoorInfo>> GetISCDoorList(ISCHostParam param);

        /// <summary>
        /// 海康ISCOpenERP平台，获取门禁、读卡器状态
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<List<StatusInfo>> GetISCDoorStatus(ISCHostParam param);

        /// <summary>
        /// 萤石云平台，查询门禁设备信息
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        Task<DeviceBasicData> GetYSDeviceInfo(string ip);

        /// <summary>
        /// 海康SDK平台，设备注册登录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        /// <returns></returns>
        Task<int> HKSDKDeviceLogin(string ip, string port, string user, string pass);

        /// <summary>
        /// 海康SDK平台，布防
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        Task<bool> HKSDKSetAlarm(string ip);

        /// <summary>
        /// 海康SDK平台，注销设备
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        Task<bool> HKSDKDeleteDevice(string ip);
        /// <summary>
        /// Returns door access device totals, scoped by the user id and access flag.
        /// </summary>
        Task<PandaAcsVms> GetACSDevieSum(int userID, bool userAccess);
    }
}
