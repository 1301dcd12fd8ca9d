// Stand-in for the other servers the service calls over HTTP and that cannot be had here: the IoT
// platform with its restful service and Influxdb port, the workflow service, the video platform,
// CivData and the OMS scheduler. It answers the paths the code
// calls from what it is sent and what it was told before, keeping its state in memory.
using System;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Platforms
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds the program; the URLs come from appsettings.json unless args carry --urls.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.ConfigureHttpJsonOptions(options =>
            {
                options.SerializerOptions.PropertyNamingPolicy = null;
                options.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            });
            var app = builder.Build();
            new IotPlatform().Map(app);
            new WorkFlow(Data<JsonArray>("flows.json")).Map(app);
            new VideoPlatform(Data<Camera[]>("cameras.json")).Map(app);
            new CivData(Data<JsonArray>("connections.json")).Map(app);
            new Oms().Map(app);
            return app;
        }

        /// <summary>
        /// Reads a data file that is built into the assembly.
        /// </summary>
        internal static T Data<T>(string name)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                return JsonSerializer.Deserialize<T>(stream);
            }
        }

        /// <summary>
        /// Reads the request body as a JSON object whatever its content type; null when it is not one.
        /// Names are matched without case, as the callers' Newtonsoft does.
        /// </summary>
        internal static async Task<JsonObject> ReadObject(HttpRequest request)
        {
            var text = await ReadText(request);
            try
            {
                return JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        internal static async Task<string> ReadText(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body))
            {
                return await reader.ReadToEndAsync();
            }
        }

        /// <summary>
        /// The text of a member, or "" when it is missing or null.
        /// </summary>
        internal static string Text(JsonNode node, string name)
        {
            var value = node?[name];
            if (value == null)
            {
                return "";
            }
            return value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString();
        }

        internal static int ToInt(string text, int fallback)
        {
            int value;
            return int.TryParse(text, out value) ? value : fallback;
        }

        internal static DateTime? ToTime(string text)
        {
            DateTime value;
            return DateTime.TryParse(text, out value) ? value : (DateTime?)null;
        }
    }
}
