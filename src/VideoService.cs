/*
 * Serves camera data by joining database rows that link device codes to camera IDs (VMSID) with a
 * camera list fetched over HTTP from a downstream service whose base URL comes from
 * _businessService.GetOcelotDownUrl. Every HTTP call first resolves the site code through
 * GetSiteCode and sends it as the site-code header. The private helpers GetCameraList,
 * GetCameraListByPage and GetCameraCount read the camera endpoints. Public methods query the
 * hookup table through Dapper or the repositories, then look up each VMSID in the camera list to
 * fill in names, credentials, addresses and activity. A per-user attention table marks the cameras
 * a user follows, and SaveVideoAttentionInfo toggles those rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Gridify;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Dynamic;
using SqlSugar;
using System.Linq.Expressions;
using Panda.Common;
using Newtonsoft.Json;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 视频基础服务
    /// </summary>
    public class VideoService : IVideoService, IScopedAutoDIable
    {
        /// <summary>
        /// Collaborators are assigned once in the constructor and only read afterwards; the
        /// repositories serve the attention and hookup tables, and _dapper runs the hand-built SQL.
        /// </summary>
        private IVideoAttentionRepository _videoAttentionRepository;
        private IVideoDeviceRelationshipRepository _videoDeviceRelationshipRepository;
        private IBusinessService _businessService;
        private readonly IDapperService _dapper;
        private IStationRepository _stationRepository;

        /// <summary>
        /// Only stores the injected dependencies. No HTTP or database work happens here, so the
        /// site code and camera list are fetched fresh on every call that needs them.
        /// </summary>
        public VideoService
         (
          IDapperService dapper,
          IVideoAttentionRepository videoAttentionRepository,
          IVideoDeviceRelationshipRepository videoDeviceRelationshipRepository,
          IBusinessService businessService,
          IStationRepository stationRepository
        )
        {
            _dapper = dapper;
            _videoAttentionRepository = videoAttentionRepository;
            _videoDeviceRelationshipRepository = videoDeviceRelationshipRepository;
            _businessService = businessService;
            _stationRepository = stationRepository;
        }
        /// <summary>
        /// 保存视频关注
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public async Task SaveVideoAttentionInfo(SaveVideoAttentionParam param)
        {
            // A user has at most one attention row per VMSID as far as this method is concerned.
            // It looks for that row to decide between adding and removing.
            var rel = _videoAttentionRepository.TableNoTracking.Where(p => p.UserID == param.UserID && p.VMSID == param.VMSID).FirstOrDefault();
            // The new ID is a GUID in "N" format (32 hex digits, no hyphens). When a row already
            // exists, its ID is taken but not used further, because that branch deletes the row.
            string id = (rel == null) ? System.Guid.NewGuid().ToString("N") : rel.ID;
            // Acts as a toggle: calling twice with the same UserID and VMSID inserts a row and
            // then deletes it, leaving no row.
            if (rel == null)
            {
                await _videoAttentionRepository.InsertAsync(new VideoAttentionEntity
                {
                    ID = id,
                    UserID = param.UserID,
                    VMSID = param.VMSID
                });
            }
            else
            {
                // Deleting an existing row is how a user stops following a camera; there is no
                // separate remove method in this class.
                _videoAttentionRepository.Delete(rel);
            }
        }

        /// <summary>
        /// 保存设备关联视频关系
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public async Task SaveDeviceVideoRelationship(SaveDeviceVideoRelationshipParam param)
        {
            await _videoDeviceRelationshipRepository.SaveDeviceVideoRelationship(param);
        }

        /// <summary>
        /// 保存设备关联视频关系(针对绿道项目)
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public async Task SaveDeviceVideoMenJin(SaveDeviceVideoMenJinParam param)
        {
            await _videoDeviceRelationshipRepository.SaveDeviceVideoMenJin(param);
        }

        /// <summary>
        /// 删除设备关联视频关系
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task DeleteDeviceVideoRelationship(string id)
        {
            await _videoDeviceRelationshipRepository.DeleteDeviceVideoRelationship(id);
        }

        /// <summary>
        /// 根据DeviceType查询视频列表
        /// </summary>
        /// <returns></returns>
        public async Task<List<DeviceTreeResult>> GetVideoDeviceListByDeviceType(QueryVideoDeviceRelationshipParam param)
        {
            List<DeviceTreeResult> result = new List<DeviceTreeResult>();

            // deviceType is required because it selects which device account tables are unioned
            // below.
            if (string.IsNullOrEmpty(param.deviceType))
            {
                throw new Exception($"请输入正确的参数!");
            }
            // Each returned config names an AccountTableName, and every one of those tables
            // becomes a branch of the union.
            var devicetypes = await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(param.deviceType, "");
            if (devicetypes == null || devicetypes.Count() == 0)
            {
                throw new Exception($"请输入正确的DeviceType!");
            }

            List<string> tableSql = new List<string>();

            foreach (var config in devicetypes)
            {
                // Not every account table has the ordering column. When it is missing, the literal
                // 0 is selected under the same alias so all union branches keep the same columns.
                var hasOrderColumn = await _dapper.ExistColumn(config.AccountTableName, $"顺序");
                // The displayed name is the short name when that is non-empty, otherwise the full
                // name. Soft-deleted devices are excluded per table.
                tableSql.Add($@" SELECT 编码,{(hasOrderColumn ? "顺序" : "0 顺序")},CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称,坐标位置,父设备编码 FROM {config.AccountTableName} WHERE 是否删除=0");
            }
            // IsConverned is 1 when the left join finds an attention row for @userID on the same
            // VMSID, otherwise 0. Only non-deleted hookup rows whose device code exists in one of
            // the account tables survive the inner join.
            var sql = $@"SELECT A.设备编码 DeviceCode,E.设备名称 DeviceName,A.设备类型 DeviceType,E.坐标位置 Position,A.VMSID,CASE WHEN D.ID is not null THEN 1 ELSE 0 END IsConverned
                            FROM 安防_视频设备挂接表 A JOIN ({string.Join("union", tableSql)}) E ON A.设备编码 = E.编码                           
                            LEFT JOIN (SELECT * FROM 安防_视频关注表 WHERE 用户ID=@userID) D ON A.VMSID = D.VMSID
                            WHERE A.是否删除 = 0";

            if (!string.IsNullOrEmpty(param.keyWord))
            {
                sql += $"AND E.设备名称 like @queryInfo";
            }
            // The permission filter applies only for a positive userID with userAccess set. The
            // returned SQL is embedded as a subquery that matches a device by its own code or its
            // parent's code, so children of permitted devices are also shown.
            if(param.userID>0 && param.userAccess)
            {
                var permissionSql=await _businessService.GetPermissionSql(param.userID,"",0);
                if (!string.IsNullOrWhiteSpace(permissionSql))
                {
                    sql+=" AND (E.编码 in ("+permissionSql+") OR E.父设备编码 in ("+permissionSql+"))";
                }
                
            }
            // Sorting by DeviceType keeps each type's rows together before the grouping loop
            // below. Within a device, followed channels come first because IsConverned is sorted
            // descending.
            sql += $" ORDER BY DeviceType,顺序,DeviceName,IsConverned DESC";

            // queryInfo is always passed, and it is wrapped in % for a contains match. It is only
            // referenced when the keyword clause was appended.
            var dt = await _dapper.QueryAsync(sql, new { userID = param.userID, queryInfo = "%" + param.keyWord + "%" });
            // An empty result is reported as an error instead of an empty list.
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new Exception($"设备不存在!");
            }

            // The full unpaged camera list is fetched once and searched for every row.
            var cameras = await GetCameraList();
            
            foreach (DataRow dr in dt.Rows)
            {
                var channel = new VideoPlayChannelListResult
                {
                    VMS_DeviceID = dr["VMSID"].ToString(),
                    IsConverned = Convert.ToInt32(dr["IsConverned"])
                };

                // A row whose VMSID is not in the camera list is still kept. It gets ChannelID "0"
                // and empty strings for the other camera fields.
                var camera = cameras.Where(w => w.id == channel.VMS_DeviceID).FirstOrDefault();
                channel.ChannelID = camera != null ? camera.channel.ToString() : "0";
                channel.ChannelName = camera != null ? camera.name : "";
                channel.username = camera != null ? camera.username : "";
                channel.password = camera != null ? camera.password : "";
                channel.address = camera != null ? camera.address : "";
                channel.protocol = camera != null ? camera.protocol : "";
                var bindDevice = new BindDeviceInfoResult { DeviceCode = dr["DeviceCode"].ToString(), DeviceName = dr["DeviceName"].ToString(),Position=dr["Position"].ToString()};
                // Builds a two-level tree: one DeviceTreeResult per DeviceType, one
                // BindDeviceInfoResult per DeviceCode inside it, and one channel per hookup row.
                // For example, rows (T1,D1,v1), (T1,D1,v2), (T1,D2,v3) give tree T1 with D1
                // holding two channels (BindVideoNum 2) and D2 holding one.
                if (result.FindAll(x => x.DeviceType == dr["DeviceType"].ToString()).Count() == 0)
                {
                    DeviceTreeResult tree = new DeviceTreeResult();
                    tree.DeviceType = dr["DeviceType"].ToString();
                    bindDevice.ChannelList.Add(channel);
                    bindDevice.BindVideoNum += 1;
                    tree.Devices.Add(bindDevice);
                    result.Add(tree);                   
                }
                else
                {
                    // The type already exists. If this device code is new within it, the freshly
                    // built bindDevice is added with its first channel.
                    if (result.Where(x => x.DeviceType == dr["DeviceType"].ToString()).FirstOrDefault().Devices.FindAll(y => y.DeviceCode == bindDevice.DeviceCode).Count() == 0)
                    {
                        bindDevice.ChannelList.Add(channel);
                        bindDevice.BindVideoNum += 1;
                        result.Where(x => x.DeviceType == dr["DeviceType"].ToString()).FirstOrDefault().Devices.Add(bindDevice);
                    }
                    else
                    {
                        // The device is already in the tree. Its existing entry receives the
                        // channel and an increment, and the bindDevice built for this row is
                        // discarded.
                        result.Where(x => x.DeviceType == dr["DeviceType"].ToString()).FirstOrDefault().Devices.Where(y => y.DeviceCode == bindDevice.DeviceCode).FirstOrDefault().ChannelList.Add(channel);

                        result.Where(x => x.DeviceType == dr["DeviceType"].ToString()).FirstOrDefault().Devices.Where(y => y.DeviceCode == bindDevice.DeviceCode).FirstOrDefault().BindVideoNum += 1;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 根据设备编码获取视频播放列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public async Task<List<VideoPlayChannelListResult>> GetVideoPlayListByDeviceCode(QueryPlayParam param)
        {
            List<VideoPlayChannelListResult> result = new List<VideoPlayChannelListResult>();
            // Both a device code and a non-zero user are required, because the user scopes the
            // attention join.
            if (string.IsNullOrEmpty(param.DeviceCode) || param.UserID == 0)
            {
                throw new Exception($"请输入正确的参数!");
            }

            // Lists every non-deleted camera bound to one device and flags each with IsConverned 1
            // when this user follows it. Sorting descending puts followed cameras first.
            var sql = $@"SELECT A.VMSID VMS_DeviceID,CASE WHEN D.ID is not null THEN 1 ELSE 0 END IsConverned
                            FROM 安防_视频设备挂接表 A 
                            LEFT JOIN (SELECT * FROM 安防_视频关注表 WHERE 用户ID=@userID) D ON A.VMSID = D.VMSID
                            WHERE A.是否删除 = 0 AND A.设备编码=@deviceCode";

            sql += $" ORDER BY IsConverned DESC";

            // Dapper maps the aliased columns VMS_DeviceID and IsConverned directly onto
            // VideoPlayChannelListResult.
            var records = await _dapper.QueryAsync<VideoPlayChannelListResult>(sql, new { userID = param.UserID, deviceCode = param.DeviceCode });

            var cameras = await GetCameraList();

            foreach (var item in records)
            {
                // Unlike the tree method, hookup rows whose VMSID is absent from the camera list
                // are dropped here. The SQL order is kept for the rows that remain.
                if (cameras != null && cameras.Where(x => x.id == item.VMS_DeviceID).Count() > 0)
                {
                    result.Add(new VideoPlayChannelListResult
                    {
                        ChannelName = cameras.Where(x => x.id == item.VMS_DeviceID).FirstOrDefault().name,
                        VMS_DeviceID = item.VMS_DeviceID,
                        IsConverned = item.IsConverned,
                        username = cameras.Where(x => x.id == item.VMS_DeviceID).FirstOrDefault().username,
                        password = cameras.Where(x => x.id == item.VMS_DeviceID).FirstOrDefault().password,
                        protocol = cameras.Where(x => x.id == item.VMS_DeviceID).FirstOrDefault().protocol,
                        address = cameras.Where(x => x.id == item.VMS_DeviceID).FirstOrDefault().address
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// 获取当前场站ID
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetSiteCode()
        {
            // The site code is a system configuration value stored under the key "SiteCode".
            return await _businessService.GetSysConfigurateValue("SiteCode", "");
        }

        /// <summary>
        /// 获取摄像机列表（不分页）
        /// </summary>
        /// <returns></returns>
        private async Task<List<CameraResult>> GetCameraList()
        {
            List<CameraResult> Cameras = new List<CameraResult>();
            var siteCode = await GetSiteCode();
            // An empty site code stops the call before any HTTP request, because the camera
            // service receives it as the site-code header.
            if (siteCode == "")
                throw new Exception("获取SiteCode失败");
            // The base URL is resolved through the Ocelot downstream lookup each time, and the
            // endpoint path is appended to it.
            var vmsUrl = await _businessService.GetOcelotDownUrl("pandavms");
            var url = vmsUrl + "/pandavms/camera/list";
            var headers = new Dictionary<string, string>()
            {
                {"site-code",siteCode}
            };
            string webResult = "";
            // The helper reports failure through the webResult out parameter. Any non-blank text
            // there is treated as a failed call, and the returned body is not read.
            var response = HttpHelper.HttpGet(url, "", out webResult, headers);
            if (!string.IsNullOrWhiteSpace(webResult))
            {
                throw new Exception($"调用camera/list接口失败：{webResult}");
            }
            try
            {
                var listResult = JsonConvert.DeserializeObject<CameraListResult>(response);
                // The list is accepted only when code is 200 and msg is empty. A non-200 code with
                // a message throws, and the catch below rethrows it with the parsing prefix. Any
                // other combination, or a null result, returns an empty list.
                if (listResult != null && listResult.code == 200 && listResult.msg == "")
                {
                    Cameras = listResult.data;
                }
                else if (listResult != null && listResult.code != 200 && listResult.msg != "")
                {
                    throw new Exception(listResult.msg);
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try, whether a JSON error or the service's own message,
                // reaches callers with this prefix, and only the inner message is kept.
                throw new Exception($"解析camera/list返回信息失败：{ex.Message}");
            }
            return Cameras;
        }

        /// <summary>
        /// 获取摄像机列表(分页)
        /// </summary>
        /// <returns></returns>
        private async Task<CameraListResult> GetCameraListByPage(QueryVideoParam param)
        {
            CameraListResult Cameras = new CameraListResult();
            var siteCode = await GetSiteCode();
            if (siteCode == "")
                throw new Exception("获取SiteCode失败");
            var vmsUrl = await _businessService.GetOcelotDownUrl("pandavms");
            // Requests one page using the caller's PageIndex and PageSize, with onlysons=1 always
            // sent. The optional filters below are escaped with Uri.EscapeDataString before they
            // are appended.
            var url = string.Format("{0}/pandavms/camera/list?page={1}&pageSize={2}&onlysons=1", vmsUrl, param.PageIndex, param.PageSize);
            if (!string.IsNullOrEmpty(param.Factory))
            {
                url = url + "&factory=" + Uri.EscapeDataString(param.Factory);
            }
            if (!string.IsNullOrEmpty(param.Protocol))
            {
                url = url + "&protocol=" + Uri.EscapeDataString(param.Protocol);
            }
            if (!string.IsNullOrEmpty(param.KeyWord))
            {
                url = url + "&name=" + Uri.EscapeDataString(param.KeyWord);
            }
            var headers = new Dictionary<string, string>()
            {
                {"site-code",siteCode}
            };
            string webResult = "";
            var response = HttpHelper.HttpGet(url, "", out webResult, headers);
            if (!string.IsNullOrWhiteSpace(webResult))
            {
                throw new Exception($"调用camera/list接口失败：{webResult}");
            }
            try
            {
                // The deserialized response is returned without checking code or msg. GetVideoList
                // performs that check.
                Cameras = JsonConvert.DeserializeObject<CameraListResult>(response);
            }
            catch (Exception ex)
            {
                throw new Exception($"解析camera/list返回信息失败：{ex.Message}");
            }
            return Cameras;
        }

        /// <summary>
        /// 获取摄像机数量
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="protocol"></param>
        /// <returns></returns>
        private async Task<int> GetCameraCount(string factory, string protocol, string keyWord)
        {
            var total = 0;
            var siteCode = await GetSiteCode();
            if (siteCode == "")
                throw new Exception("获取SiteCode失败");
            var vmsUrl = await _businessService.GetOcelotDownUrl("pandavms");
            // The query string starts empty after "?", so each filter adds a leading "&". With
            // only a factory filter the URL ends in "devicecount?&factory=...".
            var url = vmsUrl + "/pandavms/camera/devicecount?";
            if (!string.IsNullOrEmpty(factory))
            {
                url = url + "&factory=" + Uri.EscapeDataString(factory);
            }
            if (!string.IsNullOrEmpty(protocol))
            {
                url = url + "&protocol=" + Uri.EscapeDataString(protocol);
            }
            if (!string.IsNullOrEmpty(keyWord))
            {
                url = url + "&name=" + Uri.EscapeDataString(keyWord);
            }
            var headers = new Dictionary<string, string>()
            {
                {"site-code",siteCode}
            };
            string webResult = "";
            var response = HttpHelper.HttpGet(url, "", out webResult, headers);
            if (!string.IsNullOrWhiteSpace(webResult))
            {
                throw new Exception($"调用camera/devicecount接口失败：{webResult}");
            }
            try
            {
                var countResult = JsonConvert.DeserializeObject<CameraNumResult>(response);
                // Uses the same acceptance rules as GetCameraList. Any reply that is neither a
                // success nor an error with a message leaves total at 0.
                if (countResult != null && countResult.code == 200 && countResult.msg == "")
                {
                    total = countResult.data;
                }
                else if (countResult != null && countResult.code != 200 && countResult.msg != "")
                {
                    throw new Exception(countResult.msg);
                }

            }
            catch (Exception ex)
            {
                throw new Exception($"解析camera/devicecount返回信息失败：{ex.Message}");
            }

            return total;
        }

        /// <summary>
        /// 获取视频总数统计列表
        /// </summary>
        /// <returns></returns>
        public async Task<List<VideoNumResult>> GetVideoNumList(QueryVideoNumParam param)
        {
            List<VideoNumResult> result = new List<VideoNumResult>();

            // Keyword filtering happens inside each account-table branch, matching either the full
            // name or the short name.
            var configs= await _businessService.GetSelfDeviceTypeConfigByDeviceTypes(param.DeviceType, "");
            if (configs == null || configs.Count() == 0)
            {
                throw new Exception($"请输入正确的DeviceType!");
            }
            var tableSql=new List<string>();
            foreach(var config in configs){
                if(!string.IsNullOrWhiteSpace(param.KeyWord))
                {
                    tableSql.Add($"SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称 FROM {config.AccountTableName} WHERE 是否删除=0 and (设备名称 like @keyWord or 设备简称 like @keyWord)");
                }
                else
                {
                    tableSql.Add($"SELECT 编码,CASE WHEN ISNULL(设备简称,'') != '' THEN 设备简称 ELSE 设备名称 END AS 设备名称 FROM {config.AccountTableName} WHERE 是否删除=0");
                }
            }
            // Joins the hookup table to the unioned device codes, giving one row per non-deleted
            // binding of a device that still exists.
            var sql = $@" SELECT A.设备编码 DeviceCode,A.VMSID
                             FROM 安防_视频设备挂接表 A JOIN ({string.Join(" union ",tableSql)}) B ON A.设备编码 = B.编码
                             WHERE A.是否删除 = 0";

            
            // keyWord is always bound as a contains pattern. A null or blank KeyWord becomes "%%",
            // which is unused because the filter is then omitted.
            var list = await _dapper.QueryAsync<DeviceVideoResult>(sql, new { keyWord = "%" + param.KeyWord + "%" });
            if (list == null)
            {
                throw new Exception($"绑定设备不存在!");
            }
            var cameras = await GetCameraList();

            // Each binding's IsActice is copied from the matching camera's is_active. It is 0 when
            // the camera is missing or the camera list is null.
            list = cameras != null ? list.Select(x => new DeviceVideoResult { DeviceCode = x.DeviceCode, VMSID = x.VMSID, IsActice = cameras.Where(w => w.id == x.VMSID).FirstOrDefault() == null ? 0 : cameras.Where(w => w.id == x.VMSID).FirstOrDefault().is_active }).ToList()
                                      : list.Select(x => new DeviceVideoResult { DeviceCode = x.DeviceCode, VMSID = x.VMSID, IsActice = 0 }).ToList();

            // Counts bindings per device code. Devices without any binding do not appear in the
            // result.
            var total = list.GroupBy(x => new { x.DeviceCode }).Select(x => new VideoNumResult { Code = x.Key.DeviceCode, Total = x.Count() }).ToList();
            // Only active bindings are grouped here. IsActice is fixed at 1 by the filter, so
            // there is one group per device code.
            var goodCount = list.Where(w => w.IsActice == 1).GroupBy(x => new { x.DeviceCode, x.IsActice }).Select(x => new VideoNumResult { Code = x.Key.DeviceCode, Good = x.Count() }).ToList();

            // Merges the two counts, with Bad derived as Total minus Good. A device with 3
            // bindings of which 2 are active gives Total 3, Good 2, Bad 1, and a device with no
            // active binding gets Good 0.
            return total.Select(x => new VideoNumResult { Code = x.Code, Total = x.Total, Good = goodCount.Where(w => w.Code == x.Code).FirstOrDefault() == null ? 0 : goodCount.Where(w => w.Code == x.Code).FirstOrDefault().Good, Bad = x.Total - (goodCount.Where(w => w.Code == x.Code).FirstOrDefault() == null ? 0 : goodCount.Where(w => w.Code == x.Code).FirstOrDefault().Good) }).ToList();
        }

        /// <summary>
        /// 获取绑定视频列表
        /// </summary>
        /// <param name="Code">设备编码</param>
        /// <returns></returns>
        public async Task<List<BandVideoResult>> GetVideoBandList(string Code)
        {
            List<CameraResult> cameras = await GetCameraList();
            // These lookups are materialized in memory before the loop. The loop then works from
            // these lists and the camera list.
            var bandNumList=_videoDeviceRelationshipRepository.TableNoTracking.Where(w=>w.IsDelete==0)
                            .GroupBy(x=>new {x.VMSID})
                            .Select(x=>new {VMSID=x.Key.VMSID,BandNum=x.Count()})
                            .ToList();

            // Station names are later used to name the devices that share a camera. Only device
            // codes that match a non-deleted station code contribute a name.
            var stationList=_stationRepository.TableNoTracking.Where(x=>x.IsDelete==0).Select(x=>new {Code=x.Code,Name=x.Name}).ToList();

            var codes=_videoDeviceRelationshipRepository.TableNoTracking.Where(x=>x.IsDelete==0).Select(x=>new {Code=x.DeviceCode,Id=x.VMSID}).ToList();

            // These are the bindings shown for the requested device; each one becomes one
            // BandVideoResult.
            var relationships=_videoDeviceRelationshipRepository.TableNoTracking.Where(w=>w.IsDelete==0 && w.DeviceCode==Code)
                                                              .ToList();

            
            var bandVideos = new List<BandVideoResult>();
            foreach (var item in relationships)
            {
                var data = new BandVideoResult();
                data.ID = item.ID;
                data.VMSID = item.VMSID;
                // Camera details are filled only when the VMSID is found in the camera list.
                // Otherwise Name, ChannelName and the connection fields stay at their defaults.
                if(cameras.Where(w=>w.id==item.VMSID).Count()!=0)
                {
                    data.Name = cameras.Where(w=>w.id==item.VMSID).FirstOrDefault().name;
                    // IPC cameras are labelled with the channel prefix plus their channel number,
                    // for example channel 3 gives the prefix followed by "3". Other device types
                    // show the camera name.
                    data.ChannelName = (cameras.Where(w=>w.id==item.VMSID).FirstOrDefault().device_type == "IPC") ? ("通道"+cameras.Where(w=>w.id==item.VMSID).FirstOrDefault().channel.ToString()) : (cameras.Where(w=>w.id==item.VMSID).FirstOrDefault().name);
                    data.username = cameras.Where(w=>w.id==item.VMSID).FirstOrDefault().username;
                    data.password = cameras.Where(w=>w.id==item.VMSID).FirstOrDefault().password;
                    data.address = cameras.Where(w=>w.id==item.VMSID).FirstOrDefault().address;
                    data.protocol = cameras.Where(w=>w.id==item.VMSID).FirstOrDefault().protocol;
                }
                    
                // BandNum counts how many non-deleted bindings across all devices use this same
                // VMSID, not only bindings of the requested device.
                data.BandNum = bandNumList.Where(w=>w.VMSID==item.VMSID).Count()!=0 ? bandNumList.Where(w=>w.VMSID==item.VMSID).FirstOrDefault().BandNum : 0;
                data.MenJinCode = item.MenJinCode;
                // Joins with commas the names of stations whose codes are bound to this VMSID, in
                // station-list order. If v1 is bound to stations S1 and S2 and to a non-station
                // device, BandNum is 3 but only two names appear.
                data.BandDeviceNames = string.Join(",",stationList.Where(z=>codes.Where(w=>w.Id==item.VMSID).Select(w=>w.Code).Contains(z.Code)).Select(x=>x.Name).ToList());                
                bandVideos.Add(data);
            }
            return bandVideos;
        }

        /// <summary>
        /// 根据场站获取视频列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public async Task<PagedList<VideoListResult>> GetVideoList(QueryVideoParam param)
        {
            PagedList<VideoListResult> result = new PagedList<VideoListResult>();
            // Both paging values must be positive because they are sent as page and pageSize to
            // the camera service.
            if (param.PageIndex <= 0 || param.PageSize <= 0)
            {
                throw new Exception($"请输入正确的分页参数值!");
            }
            List<CameraResult> cameras = new List<CameraResult>();
            var pageResult = await GetCameraListByPage(param);
            // The paged reply is accepted only with code 200 and an empty msg. Any other reply
            // throws with the service message appended.
            if (pageResult != null && pageResult.code == 200 && pageResult.msg == "")
            {
                cameras = pageResult.data;
            }
            else
            {
                throw new Exception("获取视频分页列表失败:" + pageResult.msg);
            }
            // TotalCount comes from the separate devicecount endpoint with the same filters. It
            // reflects the service's count, not the number of items kept in the list below.
            result.TotalCount = await GetCameraCount(param.Factory, param.Protocol, param.KeyWord);
            result.PageIndex = param.PageIndex;
            result.PageSize = param.PageSize;
            if (cameras != null)
            {
                // Active IPC cameras are listed first, labelled with the channel prefix and
                // channel number.
                result.list.AddRange(cameras.Where(x => x.is_active == 1 && x.device_type == "IPC").Select(x => new VideoListResult
                {
                    name = x.name,
                    id = x.id,
                    Channel = x.channel,
                    ChannelName = "通道" + x.channel.ToString(),
                    Factory = x.factory,
                    DeviceType = x.device_type,
                    username = x.username,
                    password = x.password,
                    address = x.address,
                    protocol = x.protocol
                }));
                // Active NVR and GROUP entries with a parent are added next. Their name is taken
                // from an active parent found in the same page, otherwise their own name, and
                // their own name becomes ChannelName.
                result.list.AddRange(cameras.Where(x => x.is_active == 1 && (x.device_type == "NVR" || x.device_type == "GROUP") && x.parent_id != "").Select(x => new VideoListResult
                {
                    name = cameras.Where(y => y.id == x.parent_id && y.is_active == 1).Count() > 0 ? cameras.Where(y => y.id == x.parent_id && y.is_active == 1).FirstOrDefault().name : x.name,
                    id = x.id,
                    Channel = x.channel,
                    ChannelName = x.name,
                    Factory = x.factory,
                    DeviceType = x.device_type,
                    username = x.username,
                    password = x.password,
                    address = x.address,
                    protocol = x.protocol
                }));
            }
            return result;
        }
    }
}
