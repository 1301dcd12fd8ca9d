namespace Panda.Monitor.ApplicationCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ICSharpCode.SharpZipLib.Zip;
    using Microsoft.AspNetCore.Http;
    using Newtonsoft.Json;
    using NPOI.SS.UserModel;
    using Panda.Common;
    using Panda.Common.JSONResult;
    using Panda.ConfCenter;
    using Spire.Xls;
    using SqlSugar;

    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
#if DEVICESERVICE_STATIONATTRIBUTEANDMENU_GETALARMRECORD // out of the build: from another version of DeviceService (four fields and members declared nowhere); nothing calls it
        public async Task<PagedList<AlarmRecordModel>> GetAlarmRecord(AlarmHistorySearch search)
        {
            var deviceTypes = search.DeviceType.Split(',');
            if (search.getChild)
            {
                var searchTypes = _iotDeviceTypeConfig.GetListAsync(w => deviceTypes.Contains(w.ParentDeviceType) || deviceTypes.Contains(w.DeviceType))
                    .GetAwaiter().GetResult();
                deviceTypes = _iotDeviceTypeConfig.GetListAsync(w => searchTypes.Any(s => s.ParentDeviceType == w.DeviceType || s.DeviceType == w.DeviceType))
                    .GetAwaiter().GetResult().Select(w => w.DeviceType).ToArray();
            }

            List<AlarmRecordModel> models;
            if (search.hasRelieve)
            {
                var alarmRelieve = await _alarmRelieve.GetListAsync(l => l.StationCode == search.userStationCode || l.CenterCode == search.userStationCode || l.RelievePerson == search.loginer);
                models = (from l in alarmRelieve
                          where (search.alarmLevel.Length > 0 ? search.alarmLevel.Contains(l.Level.ToString()) : true) &&
                              (deviceTypes.Contains(l.DeviceTypeCode)) &&
                              (search.EquipLedgerCode == null ? true : l.EquipLedgerCode == search.EquipLedgerCode) &&
                              (search.EquipName == null ? true : l.EquipName == search.EquipName) &&
                              (search.DeviceClass == null ? true : l.DeviceClass == search.DeviceClass) &&
                              (search.searchStartTime == null || search.searchEndTime == null ? true : (l.StartTime >= search.searchStartTime && l.StartTime <= search.searchEndTime))
                          select new AlarmRecordModel
                          {
                              AlarmTime = l.AlarmTime,
                              CenterCode = l.CenterCode,
                              DeviceType = l.DeviceType,
                              DeviceTypeCode = l.DeviceTypeCode,
                              DeviceCode = l.DeviceCode,
                              EquipLedgerCode = l.EquipLedgerCode,
                              EquipName = l.EquipName,
                              StationCode = l.StationCode,
                              Level = l.Level,
                              AlarmCode = l.AlarmCode,
                              AlarmType = l.AlarmCode,
                              AlarmName = l.AlarmName,
                              EventCode = l.AlarmCode + l.StationCode + l.EquipLedgerCode + l.StartTime,
                              StartTime = l.StartTime,
                              EndTime = DateTime.Now,
                              AlarmContent = l.AlarmContent
                          }).ToList();

            }
            else
            {
                var result = await _alarmRecordPool.GetListAsync(w => w.CompareTime == DateTime.Now.Date.ToString("yyyy-MM-dd") &&
                    search.loginer == w.Account && search.userStationCode == w.StationCode && deviceTypes.Contains(w.DeviceTypeCode));
                if (search.getChild)
                {
                    var newResult = await _alarmRecordPool.GetListAsync(w => w.CompareTime == DateTime.Now.Date.ToString("yyyy-MM-dd") &&
                     search.loginer == w.Account && search.userStationCode == w.StationCode && deviceTypes.Contains(w.DeviceTypeCode) &&
                     w.IsAssetsManage == true);
                    if (newResult != null && newResult.Any())
                    {
                        if (result != null && result.Any())
                        {
                            result = result.Union(newResult).ToList();
                        }
                        else
                        {
                            result = newResult;
                        }
                    }
                }
                if (search.alarmLevel.Length > 0)
                {
                    result = result.Where(w => search.alarmLevel.Contains(w.Level.ToString())).ToList();
                }
                if (search.DeviceType.Length > 0)
                {
                    result = result.Where(w => deviceTypes.Contains(w.DeviceTypeCode)).ToList();
                }
                if (search.EquipLedgerCode != null && search.EquipLedgerCode.Length > 0)
                {
                    result = result.Where(w => w.EquipLedgerCode == search.EquipLedgerCode).ToList();
                }
                if (search.searchStartTime != null && search.searchEndTime != null)
                {
                    result = result.Where(w => w.StartTime >= search.searchStartTime && w.StartTime <= search.searchEndTime).ToList();
                }
                models = result.ToList();
            }
            var alarmList = _actionVideoService.GetActionVideoName();
            if (alarmList != null && alarmList.Any())
            {
                models.ForEach(w =>
                {
                    w.AlarmVideo = alarmList.Where(a => a.AlarmCode == w.AlarmCode && a.EquipLedgerCode == w.EquipLedgerCode).ToList();
                });
            }
            return new PagedList<AlarmRecordModel>(models, search.pageIndex, search.pageSize);
        }
#endif

        public async Task SetUserMenuList(UserMenuModel model)
        {
            var menuList = await _userMenu.GetListAsync(w => w.UserId == model.userId);
            var result = await _userMenu.UseTranAsync(async () =>
            {
                if (menuList != null && menuList.Any())
                {
                    await _userMenu.DeleteAsync(w => w.UserId == model.userId);
                }
                var newMenuList = model.models.Select(w =>
                    new UserMenuEntity
                    {
                        BackGroundColor = w.color,
                        MenuId = w.menuId,
                        UserId = model.userId,
                        Index = model.models.IndexOf(w)
                    }).ToList();
                await _userMenu.InsertRangeAsync(newMenuList);
            });

            if (!result.Data)
            {
                throw new Exception("请求失败");
            }
        }

        public async Task<Status> UpdateStationAttribute(StationAttribute data)
        {
            if (data == null)
            {
                throw new Exception("请输入正确参数");
            }

            try
            {
                //获取当前操作人
                var currentUserName = (await _dapperService.QueryAsync<string>(DeviceSql.GetUserName(data.userID))).FirstOrDefault();
                //检查设备类型配置
                var config = await _businessService.GetSelfDeviceTypeConfig(data.DeviceType);
                //检查属性点是否存在
                if (!await _dapperService.ExistColumn(config.RealTimeTableName, data.SensorNames))
                {
                    throw new Exception("该属性点不存在!");
                }

                var siteCode = await _businessService.GetSysConfigurateValue("SiteCode");
                data.SiteCode = siteCode;
                dynamic param = new
                {
                    propName = data.SensorNames,
                    value = data.Values,
                    equipNo = data.EquipLedgerCode,
                    time = data.StartTime,
                    SiteCode = siteCode,
                    IsAdd = data.IsAdd
                };
                Status result = await GetResult("UpdateStationAttribute", JsonConvert.SerializeObject(param));
                if (result.statusCode.Equals("0000"))
                {
                    await _dapperService.ExecuteAsync(DeviceSql.InsertErrorCorrectSql(new List<ErrorCorrectionRecord>
                    {
                        new ErrorCorrectionRecord
                        {
                            Code = data.EquipLedgerCode,
                            IndicatorName = data.SensorNames,
                            OperationType = OperationType.换表.ToString(),
                            OperationRemark = "修改属性点:" + data.SensorNames + ",修改值为:" + data.Values,
                            Operator = currentUserName,
                            AfterValue = data.Values,
                            BeforeValue = data.LastValues,
                            Date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            HappenTime = data.StartTime//发生时间保存一下修改的时间，这个时间和修改的时间相同，追溯数据时间了解到修改时间
                        }
                    }).FirstOrDefault());
                }
                else
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"修改失败！ 原因:{ex.Message}");
            }

            return new Status();
        }

        public async Task<Status> ChangeStationStatus(string url, string content)
        {
            var url1 = await _businessService.GetIotPlatformUrl();
            var result = HttpHelper.HttpPost($"{url1}/{url}", "", content, out string error);

            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new Exception(error);
            }

            return JsonConvert.DeserializeObject<Status>(result);
        }

        public async Task<Status> NotifyOriginalDataMaintenance(string deviceType, string deviceCodeList,
            DateTime startTime, DateTime endTime)
        {
            try
            {
                var url = await _businessService.GetIotPlatformUrl(BusinessConst.OriginalMaintain);
                var content = new
                {
                    DeviceType = deviceType,
                    DeviceCodeList = deviceCodeList,
                    StartTime = startTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    EndTime = endTime.ToString("yyyy-MM-dd HH:mm:ss")
                };

                var result = HttpHelper.HttpPost($"{url}/", "", JsonConvert.SerializeObject(content), out string error);
                if (!string.IsNullOrWhiteSpace(error))
                {
                    throw new Exception(error);
                }

                return JsonConvert.DeserializeObject<Status>(result);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
