// Stand-in for the IoT platform (物联平台, base GetIotPlatformUrl, here /iot), the restful service that
// DeviceService.GetResult calls on the same base, and the platform's Influxdb port
// (POST /api/Influxdb/{url}). It keeps, per site code, the active alarm schemes and whether the alarm
// service runs, records the other requests, and answers Status {statusCode, info, errMsg}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Platforms
{
    public class IotPlatform
    {
        private class Site
        {
            public SortedSet<int> ActiveCases = new SortedSet<int>();
            public bool AlertServiceRunning;
            public int CacheUserRefreshes;
        }

        private static readonly string[] RecordedPaths =
        {
            "UpdateStationAttribute", "Statistic/ManualStatistic", "ManualStatisticService",
            "HardwareInfo/UdateHardWareInfo", "OriginalMaintain"
        };

        private readonly Dictionary<string, Site> sites = new Dictionary<string, Site>();
        private readonly List<JsonObject> requests = new List<JsonObject>();
        private readonly Dictionary<string, List<string>> influxdb = new Dictionary<string, List<string>>();

        public void Map(WebApplication app)
        {
            app.MapPost("/iot/ActionAlert", async (HttpRequest request) =>
            {
                var body = await Program.ReadObject(request);
                if (body == null)
                {
                    return Status("1000", "", "请求体不是JSON对象");
                }
                var siteCode = Program.Text(body, "SiteCode");
                var caseId = Program.ToInt(Program.Text(body, "CaseId"), 0);
                var action = Program.Text(body, "ActionName");
                if (siteCode == "")
                {
                    return Status("1001", "", "缺少SiteCode");
                }
                if (caseId <= 0)
                {
                    return Status("1002", "", "缺少CaseId");
                }
                lock (sites)
                {
                    var site = GetSite(siteCode);
                    if (action == "update")
                    {
                        site.ActiveCases.Add(caseId);
                    }
                    else if (action == "deleteOrStop")
                    {
                        site.ActiveCases.Remove(caseId);
                    }
                    else
                    {
                        return Status("1003", "", "未知的ActionName：" + action);
                    }
                    return Status("0000", "站点" + siteCode + "启用的报警方案：" + string.Join(",", site.ActiveCases), "");
                }
            });

            app.MapPost("/iot/AlertCacheUsers", async (HttpRequest request) =>
            {
                return await SiteAction(request, site =>
                {
                    site.CacheUserRefreshes++;
                    return "报警用户缓存已刷新" + site.CacheUserRefreshes + "次";
                });
            });

            app.MapPost("/iot/StartAlertService", async (HttpRequest request) =>
            {
                return await SiteAction(request, site =>
                {
                    site.AlertServiceRunning = true;
                    return "报警服务已启动";
                });
            });

            app.MapPost("/iot/StopAlertService", async (HttpRequest request) =>
            {
                return await SiteAction(request, site =>
                {
                    site.AlertServiceRunning = false;
                    return "报警服务已停止";
                });
            });

            foreach (var path in RecordedPaths)
            {
                app.MapPost("/iot/" + path, async (HttpRequest request) =>
                {
                    var body = await Program.ReadObject(request);
                    if (body == null)
                    {
                        return Status("1000", "", "请求体不是JSON对象");
                    }
                    lock (sites)
                    {
                        requests.Add(new JsonObject
                        {
                            ["path"] = path,
                            ["time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            ["body"] = body
                        });
                        var count = requests.Count(x => (string)x["path"] == path);
                        return Status("0000", "已收到第" + count + "次" + path + "请求", "");
                    }
                });
            }

            // Read path for tests: the state of each site and the recorded requests.
            app.MapGet("/iot/State", () =>
            {
                lock (sites)
                {
                    return new
                    {
                        sites = sites.Select(x => new
                        {
                            SiteCode = x.Key,
                            ActiveCases = x.Value.ActiveCases.ToList(),
                            x.Value.AlertServiceRunning,
                            x.Value.CacheUserRefreshes
                        }).ToList(),
                        requests = new JsonArray(requests.Select(x => x.DeepClone()).ToArray())
                    };
                }
            });

            // Influxdb: answers the query it got together with the earlier ones sent to the same url.
            app.MapPost("/api/Influxdb/{**url}", async (string url, HttpRequest request) =>
            {
                var text = await Program.ReadText(request);
                lock (influxdb)
                {
                    List<string> earlier;
                    if (!influxdb.TryGetValue(url, out earlier))
                    {
                        earlier = new List<string>();
                        influxdb[url] = earlier;
                    }
                    var answer = new { url, query = text, earlier = earlier.ToList() };
                    earlier.Add(text);
                    return answer;
                }
            });
        }

        private async Task<object> SiteAction(HttpRequest request, Func<Site, string> action)
        {
            var body = await Program.ReadObject(request);
            if (body == null)
            {
                return Status("1000", "", "请求体不是JSON对象");
            }
            var siteCode = Program.Text(body, "SiteCode");
            if (siteCode == "")
            {
                return Status("1001", "", "缺少SiteCode");
            }
            lock (sites)
            {
                return Status("0000", "站点" + siteCode + action(GetSite(siteCode)), "");
            }
        }

        private Site GetSite(string siteCode)
        {
            Site site;
            if (!sites.TryGetValue(siteCode, out site))
            {
                site = new Site();
                sites[siteCode] = site;
            }
            return site;
        }

        private static object Status(string statusCode, string info, string errMsg)
        {
            return new { statusCode, info, errMsg };
        }
    }
}
