/*
 * Builds sensor time-series curves for monitoring stations over a date range. For each device type
 * and sensor set it unions metadata queries (display name, decimal places, unit, collection
 * frequency, history table), which give one result entry per station and sensor. It then unions
 * reads of each type's history table and turns every row into one point per requested sensor. The
 * points pass through optional outlier removal and then one of two thinning modes: zoom buckets,
 * or Dilution followed by linear fill-in of sparse series. Finally they are rounded and attached
 * to the matching entries in time order; the shared point list is rewritten in place at each
 * stage.
 */
using Panda.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public partial class DeviceService : IDeviceService, IScopedAutoDIable, IAutoDIable
    {
        /// <summary>
        /// 监测站实时状态
        /// </summary>
        /// <returns></returns>
        public async Task<List<SensorsDataModel>> GetSensorsDataForStation(SensorsStationSearch search)
        {
            // Both bounds are required because they feed the history BETWEEN clause and the time
            // span used by both thinning modes.
            if (search.dateFrom == default || search.dateTo == default)
            {
                throw new Exception("dateFrom、dateTo不能为空");
            }

            //区分不同设备的传感器
            var newDevices = search.acrossTables.GroupBy(x => new { x.deviceType, x.sensors }).Select(x => { return (new AcrossTable { deviceType = x.Key.deviceType, sensors = x.Key.sensors, deviceCode = string.Join(",", x.Select(a => a.deviceCode)) }); }).ToList();

            // newDevices holds one entry per distinct device type and sensor list, with the codes
            // of every device sharing them joined by commas; each entry adds one metadata query
            // here.
            List<string> deviceSqlInfo = new List<string>();
            foreach (var item in newDevices)
            {
                var config = await _businessService.GetSelfDeviceTypeConfig(item.deviceType);
                // A type with a parent type joins the parent's account table, so the name becomes
                // parent name, underscore, device name; with no live parent the isnull leaves only
                // the device's own name.
                if (!string.IsNullOrEmpty(config.ParentDeviceType))
                {
                    var config1 = await _businessService.GetSelfDeviceTypeConfig(config.ParentDeviceType);
                    // Single quotes are doubled in every literal, and the comma-joined codes and
                    // sensor names become quoted IN lists, e.g. codes "A1,B2" become ('A1','B2').
                    // The account table names come from the type configuration and are inserted as
                    // they are.
                    deviceSqlInfo.Add(@$"SELECT ST.DecimalPoint,PAE.名称  SensorName,PAE.ID PointAddressEntryID,PAE.值描述 ValueDes,ST.Unit,acc.编码 CODE ,
                                     isnull(P.设备名称+'_','')+ acc.设备名称 as Name, acc.设备简称 ShortName, '{item.deviceType.Replace("'", "''")}' as DeviceType ,采集频率 CollectFrequency,历史数据表名 HistoryTableName
                                     FROM 配置_物联设备类型配置表 A 
                                     join SCADA_Station B on A.ID = B.LedgerID
                                     JOIN (SELECT 编码,设备名称,设备简称,父设备编码 FROM {config.AccountTableName} WHERE 是否删除=0) acc ON acc.编码 = B.CODE
                                     left join (SELECT 编码,设备名称,设备简称 FROM {config1.AccountTableName} WHERE 是否删除=0) P on acc.父设备编码 = P.编码
                                     left join PointAddress PA on B.AddrSchemeID = PA.ID 
                                     left join PointAddressEntry PAE on PA.ID = PAE.版本ID
                                     left join SCADA_SensorType ST on ST.ID = PAE.传感器类型ID
                                     where ISNULL(B.是否删除,0)=0 and ISNULL(PA.FIsDelete,0)=0 and ISNULL(PAE.是否删除,0)=0 
                                     and A.设备类型 = '{item.deviceType.Replace("'", "''")}' and B.CODE in ('{item.deviceCode.Replace("'", "''").Replace(",", "','")}') 
                                     and PAE.名称 in ('{item.sensors.Replace("'", "''").Replace(",", "','")}')");
                }
                else
                {
                    // Same columns in the same order as the parent branch, which the UNION below
                    // needs; the joined SCADA_Station P is not read by the select.
                    deviceSqlInfo.Add(@$"SELECT ST.DecimalPoint,PAE.名称  SensorName,PAE.ID PointAddressEntryID,PAE.值描述 ValueDes,ST.Unit,acc.编码 CODE,
                                     acc.设备名称 as Name,acc.设备简称 ShortName, '{item.deviceType.Replace("'", "''")}' as DeviceType ,采集频率 CollectFrequency,历史数据表名 HistoryTableName
                                     FROM 配置_物联设备类型配置表 A 
                                     join SCADA_Station B on A.ID = B.LedgerID
                                     JOIN (SELECT 编码,设备名称,设备简称 FROM {config.AccountTableName} WHERE 是否删除=0) acc ON acc.编码 = B.CODE
                                     left join SCADA_Station P on B.PID = P.ID
                                     left join PointAddress PA on B.AddrSchemeID = PA.ID 
                                     left join PointAddressEntry PAE on PA.ID = PAE.版本ID
                                     left join SCADA_SensorType ST on ST.ID = PAE.传感器类型ID
                                     where ISNULL(B.是否删除,0)=0 and ISNULL(PA.FIsDelete,0)=0 and ISNULL(PAE.是否删除,0)=0 
                                     and A.设备类型 = '{item.deviceType.Replace("'", "''")}' and B.CODE in ('{item.deviceCode.Replace("'", "''").Replace(",", "','")}') 
                                     and PAE.名称 in ('{item.sensors.Replace("'", "''").Replace(",", "','")}')");
                }
            }
            // With no request entries there is no query to run, so an empty result is returned.
            if (deviceSqlInfo.Count <= 0)
            {
                return new List<SensorsDataModel>();
            }
            // UNION also removes identical metadata rows produced by overlapping groups.
            var sql = string.Join(" union ", deviceSqlInfo);
            var deviceInfoData = await _dapperService.QueryAsync<PointAddress1>(sql);

            if (!deviceInfoData.Any())
            {
                return new List<SensorsDataModel>();
            }

            //初始站端数据
            List<SensorsDataModel> list = deviceInfoData.Select(x => new SensorsDataModel { deviceType = x.DeviceType, stationCode = x.CODE, sensorName = x.SensorName, decimalPoint = x.DecimalPoint, EquipmentName = x.Name, unit = x.Unit }).ToList();

            // The list entries carry only metadata here; their dataModel is filled at the end from
            // the processed points.
            var hourWhere = "";
            if (!string.IsNullOrWhiteSpace(search.HourPartFrom) && !string.IsNullOrWhiteSpace(search.HourPartTo))
            {
                // Convert.ToInt32 lets only integers into the SQL and throws on non-numeric text;
                // the hour range includes the start and excludes the end, so 8 and 18 keep
                // readings from 08:00 through 17:59.
                hourWhere += $" and DATEPART(hh,采集时间)>={Convert.ToInt32(search.HourPartFrom)} and DATEPART(hh,采集时间)< {Convert.ToInt32(search.HourPartTo)}";
            }

            List<string> sqls = new List<string>();
            // Every history query selects exactly these sensor columns in this order, so the rows
            // of the UNION line up.
            var sensors = string.Join(",", newDevices.Select(x => x.sensors).Distinct());

            // Regrouping by type and joined code list merges the sensor lists of groups that share
            // the same devices, so each device set is read from its history table once.
            newDevices = newDevices.GroupBy(x => new { x.deviceType, x.deviceCode }).Select(x => { return (new AcrossTable { deviceType = x.Key.deviceType, deviceCode = x.Key.deviceCode, sensors = string.Join(",", x.Select(a => a.sensors)) }); }).ToList();

            foreach (var item in newDevices)
            {
                // The history table comes from the first metadata row of the same device type;
                // types whose metadata query returned nothing are skipped.
                string tableName = deviceInfoData.FirstOrDefault(x => x.DeviceType == item.deviceType)?.HistoryTableName;
                if (string.IsNullOrWhiteSpace(tableName))
                {
                    continue;
                }
                string sensorColumns = "";
                foreach (var sensor in sensors.Split(","))
                {
                    if (item.sensors.Split(",").Contains(sensor))
                    {
                        // Closing brackets are doubled so the sensor name stays one bracketed
                        // identifier.
                        sensorColumns += ",[" + sensor.Replace("]", "]]") + "]";
                    }
                    else {
                        // A sensor this device set lacks is selected as a null column under the
                        // same name, keeping the column count equal across the UNION.
                        sensorColumns += ", null [" + sensor.Replace("]", "]]") + "]";
                    }
                }
                sqls.Add($@"SELECT 设备编码,采集时间,isnull(是否在线,0)是否在线,{sensorColumns.TrimStart(',')}
                                FROM {tableName} with(nolock) 
                                WHERE [设备编码] in ('{item.deviceCode.Replace("'", "''").Replace(",", "','")}') 
                                AND 采集时间 BETWEEN '{search.dateFrom.ToTimeString("yyyy-MM-dd HH:mm:ss")}' AND '{search.dateTo.ToTimeString("yyyy-MM-dd HH:mm:ss")}' {hourWhere}  ");
            }
            if(sqls.Count==0)
            {
                // No device type had a history table, so the entries are returned without points.
                return list;
            }
            var datas = await _dapperService.QueryAsync(string.Join("\r\n union ", sqls));

            List<DeviceNormInfo> deviceNormInfos = new List<DeviceNormInfo>();
            var datasEnumerable = datas.AsEnumerable();
            // Points are built per original request entry, so deviceCode is a single code matched
            // against 设备编码, and its collection frequency comes from the first metadata row with
            // that code.
            foreach (var device in search.acrossTables)
            {
                var sensorNames = device.sensors.Split(",");
                var deviceRows = datasEnumerable.Where(w => w["设备编码"].ToString() == device.deviceCode);
                var CollectFrequency = deviceInfoData.FirstOrDefault(x => x.CODE == device.deviceCode)?.CollectFrequency;
                foreach (var sName in sensorNames)
                {
                    // index numbers one sensor's points in row order from 1; rows without a
                    // readable time are skipped and do not advance it.
                    var index = 0;
                    foreach (var data in deviceRows)
                    {
                        var time = DBTool.ToDateTimeNull(data["采集时间"]);
                        if (time != null)
                        {
                            index++;
                            // Each row yields a point for every sensor of the entry even when the
                            // column is null; online means 是否在线 above zero, and the query's isnull
                            // turns a missing flag into offline.
                            deviceNormInfos.Add(new DeviceNormInfo { index = index, isOnline = data.Field<int>("是否在线") > 0, deviceCode = device.deviceCode, normName = sName, CollDate = time.Value, Value = DBTool.ToDoubleNull(data[sName], 0), CollectFrequency = CollectFrequency });

                        }

                    }
                }
            }

            // The grouping is deferred: it is built from the list object referenced here each time
            // deviceData is enumerated, even after the variable is reassigned below.
            var deviceData = deviceNormInfos.GroupBy(w => new { DeviceCode = w.deviceCode, sensorName = w.normName });

            if (search.ignoreOutliers)
            {
                List<DeviceNormInfo> keptInfos = new List<DeviceNormInfo>();

                foreach (var item in deviceData)
                {
                    // Only points with a value are considered, so null points leave the result and
                    // a series without values disappears.
                    var valuedInfos = deviceNormInfos.Where(w => w.deviceCode == item.Key.DeviceCode && w.normName == item.Key.sensorName && w.Value != null);
                    if (valuedInfos.Any())
                    {
                        var avg = valuedInfos.Select(w => w.Value).Average().Value;
                        var StdDev = valuedInfos.Select(w => w.Value.Value).GetStdDev();
                        // Zero spread means all values are equal; the series is kept whole, since
                        // the strict comparison below would reject every point against a zero
                        // threshold.
                        if (StdDev == 0)
                        {
                            keptInfos.AddRange(valuedInfos);
                            continue;
                        }
                        // A point stays when it is strictly less than two spreads from the mean;
                        // e.g. mean 18 with spread 16 keeps values between -14 and 50, so a
                        // reading of exactly 50 is dropped.
                        keptInfos.AddRange(valuedInfos.Where(w => !w.Value.HasValue || Math.Abs(w.Value.Value - avg) < StdDev * 2));
                    }
                }
                // The filtered list replaces the original from here on, while deviceData still
                // groups the original list.
                deviceNormInfos = keptInfos;
            }

            //数据稀释
            if (search.isDilute)
            {
                // With zoom set, the range is cut into fixed buckets; otherwise large series go
                // through Dilution and short ones are filled in.
                if (!string.IsNullOrEmpty(search.zoom))
                {
                    var zoom = DBTool.ToInt(search.zoom);
                    if (zoom > 0)
                    {
                        // Bucket width in minutes: zoom hours for unit "h", zoom minutes for
                        // "min", and 5 for any other unit.
                        var bucketMinutes = 5;
                        switch (search.unit)
                        {
                            case "h":
                                bucketMinutes = zoom * 60;
                                break;
                            case "min":
                                bucketMinutes = zoom;
                                break;
                            default:
                                break;
                        }

                        // The count truncates; e.g. 24 hours with zoom 1 and unit "h" gives 1440 /
                        // 60 = 24 buckets, and a range shorter than one bucket gives 0, leaving
                        // the data unthinned.
                        var bucketCount = (int)((search.dateTo - search.dateFrom).TotalMinutes / bucketMinutes);
                        var group = deviceNormInfos.GroupBy(w => new { w.deviceCode, w.normName }).Select(w => new { w.Key.deviceCode, w.Key.normName, count = w.Count() });
                        if (bucketCount > 0)
                        {
                            // Only series with more than three points per bucket are thinned, so
                            // 24 buckets need at least 73 points; ToList fixes the counts before
                            // the list changes.
                            foreach (var item in group.Where(w => w.count > (bucketCount * 3)).ToList())
                            {
                                // Buckets are equal runs of count / bucketCount points in list
                                // order, not time windows; e.g. 100 points over 24 buckets gives
                                // runs of 4 covering the first 96. The list keeps its length
                                // inside this loop, so the Skip offsets stay valid.
                                for (int i = 1; i < bucketCount + 1; i++)
                                {
                                    // Each bucket keeps its first point, flagged; it carries the bucket's first/last/max/min, which box-plot mode reads.
                                    deviceNormInfos.Where(x => x.deviceCode == item.deviceCode && x.normName == item.normName).Skip((i - 1) * (item.count / bucketCount)).Take(item.count / bucketCount).First().isFILO = true;
                                    var bucketValues = deviceNormInfos.Where(x => x.deviceCode == item.deviceCode && x.normName == item.normName).Skip((i - 1) * (item.count / bucketCount)).Take(item.count / bucketCount).Select(y => y.Value).ToList();
                                    // Null readings are left out of the summary; a bucket of nulls
                                    // keeps its flagged point without one.
                                    bucketValues = bucketValues.Where(w => w != null).ToList();
                                    if (bucketValues.Any())
                                    {
                                        var firstPV = bucketValues.First();
                                        var lastPV = bucketValues.Last();
                                        var maxPV = bucketValues.Max();
                                        var minPV = bucketValues.Min();
                                        var deviceNormDatas = deviceNormInfos.Where(x => x.deviceCode == item.deviceCode && x.normName == item.normName).Skip((i - 1) * (item.count / bucketCount)).Take(item.count / bucketCount);
                                        if (deviceNormDatas.FirstOrDefault(w => w.isFILO) != null)
                                        {
                                            deviceNormInfos.Where(x => x.deviceCode == item.deviceCode && x.normName == item.normName).Skip((i - 1) * (item.count / bucketCount)).Take(item.count / bucketCount).FirstOrDefault().FirstPV = firstPV;
                                            deviceNormInfos.Where(x => x.deviceCode == item.deviceCode && x.normName == item.normName).Skip((i - 1) * (item.count / bucketCount)).Take(item.count / bucketCount).FirstOrDefault().LastPV = lastPV;
                                            deviceNormInfos.Where(x => x.deviceCode == item.deviceCode && x.normName == item.normName).Skip((i - 1) * (item.count / bucketCount)).Take(item.count / bucketCount).FirstOrDefault().MaxPV = maxPV;
                                            deviceNormInfos.Where(x => x.deviceCode == item.deviceCode && x.normName == item.normName).Skip((i - 1) * (item.count / bucketCount)).Take(item.count / bucketCount).FirstOrDefault().MinPV = minPV;
                                        }
                                    }
                                }
                                // Unflagged points are removed only after every bucket is marked,
                                // leaving one point per bucket; points past the last full run are
                                // removed too.
                                deviceNormInfos.RemoveAll(w => w.deviceCode == item.deviceCode && w.normName == item.normName && !w.isFILO);
                            }
                        }
                    }
                }
                else
                {
                    foreach (var item in deviceData)
                    {
                        var sensorPoints = deviceNormInfos.Where(w => w.deviceCode == item.Key.DeviceCode && w.normName == item.Key.sensorName).ToList();
                        // Only series with at least one value and more than 1000 points go to
                        // Dilution.
                        if (sensorPoints.Where(w => w.Value.HasValue).Select(w => w.Value.Value).Any() && sensorPoints.Count() > 1000)
                        {
                            var pointsWithoutValue = sensorPoints.Where(w => !w.Value.HasValue).ToList();
                            // Dilution gets only the valued points; null points are appended after
                            // its output, so gaps survive but the series is out of time order
                            // until sorted later.
                            sensorPoints = Dilution(sensorPoints.Where(w => w.Value.HasValue).ToList());
                            deviceNormInfos.RemoveAll(w => w.deviceCode == item.Key.DeviceCode && w.normName == item.Key.sensorName);
                            deviceNormInfos.AddRange(sensorPoints);
                            deviceNormInfos.AddRange(pointsWithoutValue);
                        }
                    }

                    //需要补数的设备
                    var dilutionList = deviceNormInfos.GroupBy(w => new { w.deviceCode, sensorName = w.normName }).Where(w => w.Count() < 500).Select(w => new { w.Key.deviceCode, w.Key.sensorName }).ToList();
                    // Series still under 500 points get interpolated points.
                    if (dilutionList.Any())
                    {
                        double minutes = (search.dateTo - search.dateFrom).TotalMinutes;
                        //固定自然时间段
                        int number = 1;

                        // Step in minutes: 1 for ranges up to 500 minutes, otherwise the range
                        // over 500 rounded up, e.g. 10080 minutes (7 days) gives 21.
                        if (minutes <= 500)
                        {
                            number = 1;
                        }
                        else
                        {
                            number = (int)Math.Ceiling(minutes / 500);
                        }
                        foreach (var item in dilutionList)
                        {
                            var collectFrequency = deviceNormInfos.Where(x => x.deviceCode == item.deviceCode && x.normName == item.sensorName).Select(x => x.CollectFrequency).FirstOrDefault();
                            // CollectFrequency is divided by 60 and rounded to an integer, with
                            // halves going to the even number; a missing frequency counts as 0.
                            var fCollectFrequency = collectFrequency.HasValue ? Convert.ToInt32(collectFrequency.Value / 60) : 0;

                            // number is not reset between series, so a raise here carries into
                            // every series handled after this one.
                            if (fCollectFrequency > number)
                            {
                                number = fCollectFrequency;
                            }
                            // Sorting matters because Dilution output and appended null points may
                            // be out of order.
                            var deviceNorm = deviceNormInfos.Where(w => w.deviceCode == item.deviceCode && w.normName == item.sensorName).OrderBy(w => w.CollDate).ToList();
                            List<DeviceNormInfo> diluteInfos = new List<DeviceNormInfo>();
                            for (int i = 0; i < deviceNorm.Count() - 1; i++)
                            {
                                // Gaps split by truncating division; e.g. a 10 minute gap with
                                // step 3 gives candidates at +3, +6 and +9 minutes, and a gap
                                // shorter than one step gives none.
                                int insertNumber = (int)((deviceNorm[i + 1].CollDate - deviceNorm[i].CollDate).TotalMinutes / number);
                                // The change is spread over insertNumber + 1 steps, so 10 to 20
                                // with 3 candidates gives 2.5; it is null when either end has no
                                // value.
                                var perIncrease = (deviceNorm[i + 1].Value - deviceNorm[i].Value) / (insertNumber + 1);
                                for (int j = 1; j <= insertNumber; j++)
                                {
                                    var time = deviceNorm[i].CollDate.AddMinutes(j * number);
                                    if (time < deviceNorm[i + 1].CollDate)
                                    {
                                        // Candidates closer than one step to the next real point
                                        // are skipped, so in the example +9 is dropped and +3 and
                                        // +6 get 12.5 and 15.
                                        if ((deviceNorm[i + 1].CollDate - time).TotalMinutes >= number)
                                        {
                                            var deviceNormInfo = new DeviceNormInfo { CollDate = deviceNorm[i].CollDate.AddMinutes(j * number), deviceCode = item.deviceCode, normName = item.sensorName };
                                            //取插入值有值且在线才取值，否则为空
                                            if (perIncrease.HasValue && deviceNorm[i + 1].isOnline && deviceNorm[i].isOnline)
                                            {
                                                deviceNormInfo.Value = deviceNorm[i].Value + perIncrease.Value * j;
                                            }
                                            else
                                            {
                                                // If either end is offline or has no value, the
                                                // inserted point has no value, so the curve shows
                                                // the gap at step spacing.
                                                deviceNormInfo.Value = null;
                                            }

                                            diluteInfos.Add(deviceNormInfo);
                                        }

                                    }
                                }
                            }
                            // Inserted points are added after the scan, so they never shift the
                            // positions in deviceNorm.
                            deviceNormInfos.AddRange(diluteInfos);
                        }
                    }
                }

            }

            // Points are matched by code and sensor name; deviceCode came from the request and
            // stationCode from the metadata query.
            foreach (var item in list)
            {
                if (!search.isBoxPlots)
                {
                    // Values are rounded to the sensor's decimal places, or 2 when that is 0; PT
                    // has a fixed-width format, so sorting the strings gives time order.
                    item.dataModel = deviceNormInfos.Where(w => w.deviceCode == item.stationCode && w.normName == item.sensorName).Select(w => new DataModel { PT = w.CollDate.ToString("yyyy-MM-dd HH:mm:ss"), PV = w.Value == null ? (double?)null : DBTool.ToDouble(w.Value.GetValueOrDefault(), item.decimalPoint == 0 ? 2 : item.decimalPoint) }).OrderBy(w => w.PT).ToList();
                }
                else
                {
                    // Box-plot mode also copies the bucket summary, which this method sets only on
                    // points kept by zoom bucketing.
                    item.dataModel = deviceNormInfos.Where(w => w.deviceCode == item.stationCode && w.normName == item.sensorName).Select(w => new DataModel { PT = w.CollDate.ToString("yyyy-MM-dd HH:mm:ss"), PV = w.Value == null ? (double?)null : DBTool.ToDouble(w.Value.GetValueOrDefault(), item.decimalPoint == 0 ? 2 : item.decimalPoint), FirstPV = w.FirstPV, LastPV = w.LastPV, MaxPV = w.MaxPV, MinPV = w.MinPV }).OrderBy(w => w.PT).ToList();
                }


            }

            return list;
        }
       
    }
}
