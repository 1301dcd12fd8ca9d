/*
 * Computes outlier-cleaned statistics from device history tables for two queries: a paged device
 * list with one indicator's mean, amplitude and hourly figures, and per-station series of chosen
 * indicators. Both resolve the device type's config, confirm each indicator column exists in its
 * history table, then load indicator metadata and the raw history in one query each per type.
 * Points turns history rows of one device and indicator into a time-ordered series, Clean splits
 * it, and Dilute optionally buckets the normal part. The other interface members throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Cleaned history data of devices. Cleaning reads a device type's history table and sets apart
    /// the values that lie k standard deviations or more from the mean of their series (k is the
    /// search's algorithmValue, 2 by default, the rule the station curves use for ignoreOutliers).
    /// The other members of IDeviceManageService are called by nothing in this program.
    /// </summary>
    public class DeviceManageService : IDeviceManageService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// GetDevicesCleanHisotryDatas always uses this k; the station search uses it only when
        /// algorithmValue is null.
        /// </summary>
        private const double DefaultAlgorithmValue = 2;

        private readonly IDapperService _dapperService;
        private readonly IBusinessService _businessService;

        public DeviceManageService(IDapperService dapperService, IBusinessService businessService)
        {
            _dapperService = dapperService;
            _businessService = businessService;
        }

        /// <summary>
        /// A page of devices of the type with the cleaned values of one indicator between BTime and
        /// ETime: their mean, their amplitude (max - min) and hourly mean, max and min.
        /// </summary>
        public async Task<PagedList<DeviceMonitorData>> GetDevicesCleanHisotryDatas(DeviceMonitorSerach search)
        {
            // GetConfig throws on a blank or unknown type. The indicator name becomes a column of
            // the history query, so its existence is checked before any data is read.
            var config = await GetConfig(search.DeviceType);
            await CheckColumn(config.HistoryTableName, search.SensorName);
            var where = "";
            // One name parameter serves both columns as a contains match.
            if (!string.IsNullOrWhiteSpace(search.DeviceName))
                where += " and (设备名称 like @name or 设备简称 like @name)";
            // A non-numeric, zero or negative UserID skips the permission filter.
            if (int.TryParse(search.UserID, out var userId) && userId > 0)
            {
                var permissionSql = await _businessService.GetPermissionSql(userId);
                if (!string.IsNullOrWhiteSpace(permissionSql))
                    where += $" and 编码 in (select 设备编码 from ({permissionSql}) auth)";
            }
            var sql = $"select 编码 DeviceCode,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END DeviceName from {config.AccountTableName} where isnull(是否删除,0)=0{where}";
            // Devices are paged by code, so history is loaded only for the codes of this page.
            var page = await _dapperService.QueryPageAsync<DeviceMonitorData>(sql, "DeviceCode", search.PageIndex, search.PageSize, new { name = $"%{search.DeviceName}%" });
            // An empty page returns before the metadata and history queries, which would otherwise
            // get an empty code list.
            if (!page.list.Any())
            {
                return page;
            }
            var codes = page.list.Select(x => x.DeviceCode).ToArray();
            var sensors = (await GetSensors(config, codes, new[] { search.SensorName })).ToList();
            var history = await GetHistory(config.HistoryTableName, codes, new[] { search.SensorName }, search.BTime, search.ETime);
            foreach (var device in page.list)
            {
                var sensor = sensors.FirstOrDefault(x => x.CODE == device.DeviceCode);
                // Without a metadata row the values round to 2 places; the metadata query already
                // turns a null DecimalPoint into 2.
                var dp = sensor?.DecimalPoint ?? 2;
                device.SensorName = search.SensorName;
                device.Unit = sensor?.Unit;
                // Only the normal points count here; the set-apart points are dropped.
                var (normal, _) = Clean(Points(history, device.DeviceCode, search.SensorName), DefaultAlgorithmValue);
                var values = normal.Select(x => x.PV.Value).ToList();
                // A device with no valued points keeps its code, name, indicator and unit but gets
                // no statistics or hourly rows.
                if (values.Count == 0)
                {
                    continue;
                }
                device.AvgValue = Math.Round(values.Average(), dp);
                device.AmplitudeValue = Math.Round(values.Max() - values.Min(), dp);
                // PT is formatted yyyy-MM-dd HH:mm:ss, so its first 13 characters are date and
                // hour, and adding ":00:00" gives the hour's start. Only the hourly mean is
                // rounded; max and min stay as read.
                device.deviceMonitorSensorDatas = normal.GroupBy(x => x.PT.Substring(0, 13)).Select(g => new DeviceMonitorSensorData
                {
                    SensorTime = g.Key + ":00:00",
                    AvgValue = Math.Round(g.Average(x => x.PV.Value), dp),
                    MaxValue = g.Max(x => x.PV.Value),
                    MinValue = g.Min(x => x.PV.Value)
                }).ToList();
            }
            return page;
        }

        /// <summary>
        /// The cleaned series of the chosen indicators of each device between dateFrom and dateTo:
        /// normal points in dataModel, the set-apart ones in dataAbnormalModel (left out when
        /// ignoreOutliers), with min, max, mean, last value, good rate (share of normal points, %) and
        /// online rate (%). With isDilute and a zoom, the normal points are merged into buckets of
        /// zoom hours ("h") or minutes ("min"), each with its first, last, max, min, mean, max - min
        /// and variance.
        /// </summary>
        public async Task<List<SensorsCleanDataModel>> GetSensorsCleanDataForStation(SensorsStationCleanSearch search)
        {
            // A default DateTime counts as not given, and the message names both fields.
            if (search.dateFrom == default || search.dateTo == default)
            {
                throw new Exception("dateFrom、dateTo不能为空");
            }
            var result = new List<SensorsCleanDataModel>();
            var k = search.algorithmValue ?? DefaultAlgorithmValue;
            // Grouping by device type gives one config, one set of column checks and one history
            // load per type. A null acrossTables yields an empty result.
            foreach (var byType in (search.acrossTables ?? new List<AcrossCleanTable>()).GroupBy(x => x.deviceType))
            {
                var config = await GetConfig(byType.Key);
                var codes = byType.Select(x => x.deviceCode).Distinct().ToArray();
                // Names are split on commas, trimmed, blanks dropped and deduplicated across all
                // entries of the type; " a, b,,a" gives a and b.
                var sensorNames = byType.SelectMany(x => x.sensors.Split(',')).Select(x => x.Trim()).Where(x => x != "").Distinct().ToArray();
                foreach (var name in sensorNames)
                {
                    // Every name is checked before GetHistory writes it into the column list.
                    await CheckColumn(config.HistoryTableName, name);
                }
                var sensors = (await GetSensors(config, codes, sensorNames)).ToList();
                var history = await GetHistory(config.HistoryTableName, codes, sensorNames, search.dateFrom, search.dateTo);
                foreach (var table in byType)
                {
                    // Each entry is handled with its own indicator list, so two entries for the
                    // same device give separate models.
                    foreach (var name in table.sensors.Split(',').Select(x => x.Trim()).Where(x => x != "").Distinct())
                    {
                        // Metadata matches on device and indicator name; without it the name and
                        // unit stay null and the mean rounds to 2 places.
                        var sensor = sensors.FirstOrDefault(x => x.CODE == table.deviceCode && x.SensorName == name);
                        var points = Points(history, table.deviceCode, name);
                        // Clean flags set-apart points with IsAbnormal = 1 on the same objects it
                        // returns.
                        var (normal, abnormal) = Clean(points, k);
                        var values = normal.Select(x => x.PV.Value).ToList();
                        var model = new SensorsCleanDataModel
                        {
                            stationCode = table.deviceCode,
                            sensorName = name,
                            equipmentName = sensor?.Name,
                            unit = sensor?.Unit,
                            dataModel = Dilute(normal, search),
                            dataAbnormalModel = search.ignoreOutliers ? new List<DataCleanModel>() : abnormal
                        };
                        // goodRate counts only valued points: 18 normal and 2 set apart give 90.
                        // currentData is the last normal value in time order.
                        if (values.Count > 0)
                        {
                            model.minData = values.Min();
                            model.maxData = values.Max();
                            model.avgData = Math.Round(values.Average(), sensor?.DecimalPoint ?? 2);
                            model.currentData = values.Last();
                            model.goodRate = Math.Round(100d * normal.Count / (normal.Count + abnormal.Count), 2);
                        }
                        // onlineRate counts every point, those without a value too: 3 online of 4
                        // gives 75.
                        if (points.Count > 0)
                        {
                            model.onlineRate = Math.Round(100d * points.Count(x => x.IsOnline == 1) / points.Count, 2);
                        }
                        result.Add(model);
                    }
                }
            }
            return result;
        }

        private async Task<IotDeviceTypeConfig> GetConfig(string deviceType)
        {
            // A blank type skips the lookup and fails with the same message as an unknown one.
            var config = string.IsNullOrWhiteSpace(deviceType) ? null : await _businessService.GetSelfDeviceTypeConfig(deviceType);
            if (config == null || string.IsNullOrWhiteSpace(config.HistoryTableName))
            {
                throw new Exception("请输入正确的DeviceType!");
            }
            return config;
        }

        private async Task CheckColumn(string table, string column)
        {
            // A blank name fails before any lookup; the message names the table and the column.
            if (string.IsNullOrWhiteSpace(column) || !await _dapperService.ExistColumn(table, column))
            {
                throw new Exception("表:" + table + " 不存在列:" + column);
            }
        }

        /// <summary>
        /// Name, unit and decimal places of the indicators of the devices (their point table).
        /// </summary>
        private async Task<IEnumerable<PointAddress1>> GetSensors(IotDeviceTypeConfig config, string[] codes, string[] sensorNames)
        {
            // Indicators are the entries of the station's address scheme (版本ID = AddrSchemeID)
            // whose 名称 is asked for; a missing DecimalPoint reads 2. There is one row per matching
            // device and indicator.
            var sql = $@"select sta.Code CODE,CASE WHEN ISNULL(acc.设备简称,'') != '' THEN acc.设备简称 ELSE acc.设备名称 END Name,PAE.名称 SensorName,ST.Unit,isnull(ST.DecimalPoint,2) DecimalPoint
                         from SCADA_Station sta
                         join {config.AccountTableName} acc on acc.编码 = sta.Code
                         join PointAddressEntry PAE on PAE.版本ID = sta.AddrSchemeID and isnull(PAE.是否删除,0)=0
                         left join SCADA_SensorType ST on ST.ID = PAE.传感器类型ID
                         where isnull(sta.是否删除,0)=0 and sta.Code in @codes and PAE.名称 in @sensorNames";
            return await _dapperService.QueryAsync<PointAddress1>(sql, new { codes, sensorNames });
        }

        private async Task<DataTable> GetHistory(string table, string[] codes, string[] sensorNames, object dateFrom, object dateTo)
        {
            var columns = new StringBuilder();
            foreach (var name in sensorNames)
            {
                // Each name is bracketed with any ] doubled, so "a]b" becomes [a]]b] and names
                // with spaces or brackets still form one column.
                columns.Append(",[" + name.Replace("]", "]]") + "]");
            }
            // A null 是否在线 reads 0, the time bounds are inclusive, and rows come in time order,
            // which Points and the later First/Last rely on.
            var sql = $@"select 设备编码,采集时间,isnull(是否在线,0) 是否在线{columns}
                         from {table} where 设备编码 in @codes and 采集时间 between @dateFrom and @dateTo order by 采集时间";
            return await _dapperService.QueryAsync(sql, new { codes, dateFrom, dateTo });
        }

        /// <summary>
        /// The series of one indicator of one device, in time order.
        /// </summary>
        private static List<DataCleanModel> Points(DataTable history, string code, string sensorName)
        {
            // Rows without a time are skipped; a null value stays a point with null PV, which
            // Clean later drops but onlineRate still counts. Any positive 是否在线 reads 1.
            return history.AsEnumerable()
                .Where(row => Convert.ToString(row["设备编码"]) == code && !(row["采集时间"] is DBNull))
                .Select(row => new DataCleanModel
                {
                    PT = Convert.ToDateTime(row["采集时间"]).ToString("yyyy-MM-dd HH:mm:ss"),
                    PV = row[sensorName] is DBNull ? (double?)null : Convert.ToDouble(row[sensorName]),
                    IsOnline = Convert.ToInt32(row["是否在线"]) > 0 ? 1 : 0
                }).ToList();
        }

        /// <summary>
        /// Splits the valued points into normal ones and those k standard deviations or more from the
        /// mean (marked IsAbnormal). A series of fewer than two values, or with no spread, is all normal.
        /// </summary>
        private static (List<DataCleanModel> normal, List<DataCleanModel> abnormal) Clean(List<DataCleanModel> points, double k)
        {
            var valued = points.Where(x => x.PV.HasValue).ToList();
            // With one value or none there is no spread to compare against.
            if (valued.Count < 2)
            {
                return (valued, new List<DataCleanModel>());
            }
            var avg = valued.Average(x => x.PV.Value);
            var stdDev = valued.Select(x => x.PV.Value).GetStdDev();
            // With zero spread, k * stdDev is 0 and every point would meet the >= test, so all
            // points are kept as normal instead.
            if (stdDev == 0)
            {
                return (valued, new List<DataCleanModel>());
            }
            // Example: nine 1s and one 11 have mean 2 and a standard deviation of about 3, so with
            // k = 2 only 11, which lies 9 from the mean, is set apart.
            var abnormal = valued.Where(x => Math.Abs(x.PV.Value - avg) >= k * stdDev).ToList();
            abnormal.ForEach(x => x.IsAbnormal = 1);
            return (valued.Where(x => x.IsAbnormal == 0).ToList(), abnormal);
        }

        /// <summary>
        /// With isDilute and a zoom above 0, merges the points into buckets of zoom hours ("h") or
        /// minutes ("min", and any other unit) counted from dateFrom; otherwise returns them as they are.
        /// </summary>
        private static List<DataCleanModel> Dilute(List<DataCleanModel> points, SensorsStationCleanSearch search)
        {
            // An unparsable zoom or one of 0 or less returns the points unbucketed.
            if (!search.isDilute || !int.TryParse(search.zoom, out var zoom) || zoom <= 0)
            {
                return points;
            }
            // "h" gives hours; any other unit counts minutes. zoom "2" with unit "h" makes buckets
            // of 120 minutes.
            var minutes = search.unit == "h" ? zoom * 60 : zoom;
            // The bucket index is the minutes since dateFrom divided by the bucket size,
            // truncated: a point 130 minutes in with 120-minute buckets falls in bucket 1, stamped
            // dateFrom plus 120 minutes. GroupBy keeps first-seen order, so buckets stay in time
            // order.
            return points.GroupBy(x => (long)((DateTime.Parse(x.PT) - search.dateFrom).TotalMinutes / minutes)).Select(g =>
            {
                var values = g.Select(x => x.PV.Value).ToList();
                var avg = values.Average();
                // PV and AvgPV both hold the mean; StddevPV holds the range (max - min) and
                // SpreadPV the variance about the bucket mean. A bucket is online when any of its
                // points is.
                return new DataCleanModel
                {
                    PT = search.dateFrom.AddMinutes(g.Key * minutes).ToString("yyyy-MM-dd HH:mm:ss"),
                    PV = avg,
                    AvgPV = avg,
                    FirstPV = values.First(),
                    LastPV = values.Last(),
                    MaxPV = values.Max(),
                    MinPV = values.Min(),
                    StddevPV = values.Max() - values.Min(),
                    SpreadPV = values.Average(v => (v - avg) * (v - avg)),
                    IsOnline = g.Any(x => x.IsOnline == 1) ? 1 : 0
                };
            }).ToList();
        }

        public Task<string> AddOrUpdatePandaDevice(DeviceParam model) => throw NotCalled(nameof(AddOrUpdatePandaDevice));

        public Task<FileStreamInfo> ExportDeviceInfos(string accountName, string info, string fieldGroup, string dateGroup, DateTime? timeFrom, DateTime? timeTo, string ids, int userID, bool IsData, bool userAccess, bool exportAll = false) => throw NotCalled(nameof(ExportDeviceInfos));

        public Task<string> ImportDeviceInfos(string deviceType, string accountName, Stream file, string userID, string userName, string importGroup, bool isCheck) => throw NotCalled(nameof(ImportDeviceInfos));

        public Task<PagedList<DeviceManageModel>> GetDeviceList(string device, int pageSize, int pageIndex, string sorts, string fields, string dataSource, string query, int userID, bool userAccess) => throw NotCalled(nameof(GetDeviceList));

        public Task<List<AbnormalDevice>> CheckDeviceList(string device, string fields) => throw NotCalled(nameof(CheckDeviceList));

        public Task FixDeviceInfo(List<AbnormalDevice> data) => throw NotCalled(nameof(FixDeviceInfo));

        public Task<List<DeviceDetailInfo>> GetDeviceDetailInfo(string accountName, string deviceType, string deviceName) => throw NotCalled(nameof(GetDeviceDetailInfo));

        public Task<List<FieldValues>> GetDeviceFieldGroup(string accountName, string fields, string querys) => throw NotCalled(nameof(GetDeviceFieldGroup));

        public Task SetAccoutType() => throw NotCalled(nameof(SetAccoutType));

        public Task<List<FieldValues>> GetAccountFieldValues(string tableName, string fields) => throw NotCalled(nameof(GetAccountFieldValues));

        public Task<List<SensorsDataModel>> GetSensorsDataForStation(IotSensorsStationSearch search) => throw NotCalled(nameof(GetSensorsDataForStation));

        public Task<bool> IsInfluxdbApiStr() => throw NotCalled(nameof(IsInfluxdbApiStr));

        /// <summary>
        /// The message names the interface member that was called.
        /// </summary>
        private static NotSupportedException NotCalled(string member)
        {
            return new NotSupportedException("IDeviceManageService." + member + ": nothing in this program calls it");
        }
    }
}
