// Stand-in for the workflow service (dictionary entry 服务器信息/WorkFlow服务): it answers the flow
// definitions it holds (flows.json) and stores the cases posted to a flow node, answering
// ResponseBase {code, msg, data} with code 0 on success.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Platforms
{
    public class WorkFlow
    {
        private const string Base = "/PandaWorkFlow/WorkFlow/EventManage/";

        private readonly JsonArray flows;
        private readonly List<JsonObject> cases = new List<JsonObject>();

        public WorkFlow(JsonArray flows)
        {
            this.flows = flows;
        }

        public void Map(WebApplication app)
        {
            app.MapGet(Base + "GetFlowCenterData", (string userID, string eventName) =>
            {
                if (string.IsNullOrEmpty(userID))
                {
                    return new { code = 1, msg = "缺少userID", data = new JsonArray() };
                }
                var data = flows.Where(x => string.IsNullOrEmpty(eventName) || Program.Text(x, "EventName") == eventName)
                    .Select(x => x.DeepClone()).ToArray();
                return new { code = 0, msg = "", data = new JsonArray(data) };
            });

            app.MapPost(Base + "PostFlowNodeData", async (HttpRequest request) =>
            {
                var body = await Program.ReadObject(request);
                var caseInfo = body?["caseInfo"];
                var flowName = Program.Text(caseInfo, "FlowName");
                var nodeName = Program.Text(caseInfo, "NodeName");
                if (!flows.Any(x => Program.Text(x, "FlowName") == flowName && Program.Text(x, "NodeName") == nodeName))
                {
                    return new { code = 1, msg = "流程" + flowName + "中没有节点" + nodeName, data = 0 };
                }
                lock (cases)
                {
                    var id = cases.Count + 1;
                    cases.Add(new JsonObject
                    {
                        ["Id"] = id,
                        ["Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        ["Post"] = body
                    });
                    return new { code = 0, msg = "", data = id };
                }
            });

            // Read path for tests: the cases posted so far.
            app.MapGet(Base + "Cases", () =>
            {
                lock (cases)
                {
                    return new JsonArray(cases.Select(x => x.DeepClone()).ToArray());
                }
            });
        }
    }
}
