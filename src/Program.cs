using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Panda.Common;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// The start: a web host whose services come from the one registration of Panda.Common,
    /// running the start-up tasks of the service layer before it listens.
    /// </summary>
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var app = Build(args);
            await StartUp(app);
            await app.RunAsync();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddPandaCommon(builder.Configuration);
            var app = builder.Build();
            // The OMS scheduler calls each patrol scheme back here (PatrolService.EditInspectionScheme registers it).
            app.MapGet("Monitor/Patrol/ExcutePatrolJob", (int schemeId, HttpContext context) =>
                context.RequestServices.GetRequiredService<IPatrolService>().ExcutePatrolJob(schemeId));
            return app;
        }

        /// <summary>
        /// Upgrades the database schema and loads the common cache.
        /// </summary>
        public static async Task StartUp(WebApplication app)
        {
            using var scope = app.Services.CreateScope();
            await scope.ServiceProvider.GetRequiredService<IDbUpdateService>().DataBaseUpgrade();
            await scope.ServiceProvider.GetRequiredService<ICacheService>().CommonCache();
        }
    }
}
