// Stand-in for the video platform (GetOcelotDownUrl("pandavms")): it keeps the cameras of cameras.json
// in memory and lists or counts those of a site code (header or query "site-code"), filtered and paged
// as asked, answering {code, msg, data} with code 200 and msg "" on success. A camera's factory is the
// maker's code (Hikvision, Dahua, Yushi), which is what the code sends as factory.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Platforms
{
    public class Camera
    {
        public string address { get; set; }
        public int channel { get; set; }
        public string created_at { get; set; }
        public string device_type { get; set; }
        public string factory { get; set; }
        public string id { get; set; }
        public int is_active { get; set; }
        public string main_url { get; set; }
        public string name { get; set; }
        public string parent_id { get; set; }
        public string password { get; set; }
        public int port { get; set; }
        public string protocol { get; set; }
        public string site_code { get; set; }
        public int status { get; set; }
        public string sub_url { get; set; }
        public string updated_at { get; set; }
        public string username { get; set; }
    }

    public class VideoPlatform
    {
        private readonly Camera[] cameras;

        public VideoPlatform(Camera[] cameras)
        {
            this.cameras = cameras;
        }

        public void Map(WebApplication app)
        {
            app.MapGet("/pandavms/camera/list", (HttpRequest request) =>
            {
                string error;
                var found = Filter(request, out error);
                if (error != null)
                {
                    return new { code = 400, msg = error, data = (object)null };
                }
                var page = Program.ToInt(request.Query["page"], 0);
                var pageSize = Program.ToInt(request.Query["pageSize"], 0);
                if (page > 0 && pageSize > 0)
                {
                    found = found.Skip((page - 1) * pageSize).Take(pageSize).ToList();
                }
                return new { code = 200, msg = "", data = (object)found };
            });

            app.MapGet("/pandavms/camera/devicecount", (HttpRequest request) =>
            {
                string error;
                var found = Filter(request, out error);
                if (error != null)
                {
                    return new { code = 400, msg = error, data = 0 };
                }
                return new { code = 200, msg = "", data = found.Count };
            });
        }

        private List<Camera> Filter(HttpRequest request, out string error)
        {
            error = null;
            var query = request.Query;
            string siteCode = request.Headers["site-code"];
            if (string.IsNullOrEmpty(siteCode))
            {
                siteCode = query["site-code"];
            }
            if (string.IsNullOrEmpty(siteCode))
            {
                error = "缺少site-code";
                return null;
            }
            string factory = query["factory"];
            string protocol = query["protocol"];
            string name = query["name"];
            string startText = query["startTime"];
            string endText = query["endTime"];
            var start = Program.ToTime(startText);
            var end = Program.ToTime(endText);
            if ((!string.IsNullOrEmpty(startText) && start == null) || (!string.IsNullOrEmpty(endText) && end == null))
            {
                error = "时间格式不正确";
                return null;
            }
            IEnumerable<Camera> found = cameras.Where(x => x.site_code == siteCode);
            if (query["onlysons"] == "1")
            {
                // Leave out the devices that hold channels (NVR and GROUP parents): only their sons remain.
                found = found.Where(x => !cameras.Any(y => y.parent_id == x.id));
            }
            if (!string.IsNullOrEmpty(factory))
            {
                found = found.Where(x => x.factory == factory);
            }
            if (!string.IsNullOrEmpty(protocol))
            {
                found = found.Where(x => x.protocol == protocol);
            }
            if (!string.IsNullOrEmpty(name))
            {
                found = found.Where(x => x.name.Contains(name));
            }
            if (start != null)
            {
                found = found.Where(x => Program.ToTime(x.created_at) >= start);
            }
            if (end != null)
            {
                found = found.Where(x => Program.ToTime(x.created_at) <= end);
            }
            return found.ToList();
        }
    }
}
