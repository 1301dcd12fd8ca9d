// Stand-in for the CivData platform (GetOcelotDownUrl("CivData"), here /CivData) and the OMS scheduler
// (GetOcelotDownUrl(), /PandaOMS/OMS/MessageConfig). CivData lists and pages the data tasks it was told
// (POST /CivData/DLTask/AddTask) and the database connections of connections.json; OMS keeps the agent
// configs it is sent, by name. Answers are ResponseBase {code, msg, data} with code 0 on success.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Platforms
{
    public class CivData
    {
        private readonly JsonArray connections;
        private readonly List<JsonObject> tasks = new List<JsonObject>();

        public CivData(JsonArray connections)
        {
            this.connections = connections;
        }

        public void Map(WebApplication app)
        {
            app.MapGet("/CivData/DLTask/GetTaskList", (HttpRequest request) =>
            {
                var query = request.Query;
                string queryInfo = query["QueryInfo"];
                string sourceId = query["SourceId"];
                var current = Program.ToInt(query["Current"], 1);
                var pageSize = Program.ToInt(query["PageSize"], 20);
                var from = Program.ToTime(query["dateFrom"]);
                var to = Program.ToTime(query["dateTo"]);
                lock (tasks)
                {
                    var found = tasks.Where(x => string.IsNullOrEmpty(queryInfo) || Program.Text(x, "taskName").Contains(queryInfo))
                        .Where(x => string.IsNullOrEmpty(sourceId) || Program.Text(x, "sourceId") == sourceId)
                        .Where(x => from == null || Program.ToTime(Program.Text(x, "createTime")) >= from)
                        .Where(x => to == null || Program.ToTime(Program.Text(x, "createTime")) <= to)
                        .ToList();
                    var list = found.Skip((current - 1) * pageSize).Take(pageSize).Select(x => x.DeepClone()).ToArray();
                    return new { code = 0, msg = "", data = new { current, pageSize, total = found.Count, list = new JsonArray(list) } };
                }
            });

            app.MapPost("/CivData/DLTask/AddTask", async (HttpRequest request) =>
            {
                var body = await Program.ReadObject(request);
                if (Program.Text(body, "taskName") == "")
                {
                    return new { code = 1, msg = "缺少taskName", data = 0 };
                }
                lock (tasks)
                {
                    tasks.Add(body);
                    return new { code = 0, msg = "", data = tasks.Count };
                }
            });

            app.MapGet("/CivData/DBConnection/SelectDbConnectionList", (string connectionType) =>
            {
                var data = connections.Where(x => string.IsNullOrEmpty(connectionType) || Program.Text(x, "connectionType") == connectionType)
                    .Select(x => x.DeepClone()).ToArray();
                return new { code = 0, msg = "", data = new JsonArray(data) };
            });
        }
    }

    public class Oms
    {
        private const string Base = "/PandaOMS/OMS/MessageConfig/";

        private readonly Dictionary<string, JsonObject> agents = new Dictionary<string, JsonObject>();

        public void Map(WebApplication app)
        {
            app.MapPost(Base + "AddIISAgentConfig", async (HttpRequest request) =>
            {
                var body = await Program.ReadObject(request);
                var name = Program.Text(body, "Name");
                if (name == "")
                {
                    return new { code = 1, msg = "缺少Name", data = "" };
                }
                lock (agents)
                {
                    agents[name] = body;
                }
                return new { code = 0, msg = "", data = name };
            });

            app.MapGet(Base + "DeleteIISAgentConfig", (string agentName) =>
            {
                lock (agents)
                {
                    if (string.IsNullOrEmpty(agentName) || !agents.Remove(agentName))
                    {
                        return new { code = 1, msg = "没有名为" + agentName + "的任务", data = "" };
                    }
                }
                return new { code = 0, msg = "", data = agentName };
            });

            // Read path for tests: the agent configs held now.
            app.MapGet(Base + "Agents", () =>
            {
                lock (agents)
                {
                    return new JsonArray(agents.Values.Select(x => x.DeepClone()).ToArray());
                }
            });
        }
    }
}
