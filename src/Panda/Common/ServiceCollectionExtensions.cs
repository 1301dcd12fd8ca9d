using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Panda.ConfCenter;
using SqlSugar;
using System.Linq;

namespace Panda.Common
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Reads the "ConfCenter" settings and registers the data access, the memory cache,
        /// HttpClient, the HTTP context accessor and every IAutoDIable class of this program
        /// under each of its interfaces (scoped for IScopedAutoDIable, else transient).
        /// </summary>
        public static IServiceCollection AddPandaCommon(this IServiceCollection services, IConfiguration configuration)
        {
            ConfigHelper.Init(configuration);
            services.AddMemoryCache();
            services.AddHttpClient();
            // UnifiedAccessService takes the request's context.
            services.AddHttpContextAccessor();
            services.AddScoped<IDapperService>(provider =>
            {
                // LogHelper is static: it writes through the logging of the container that
                // hands out the data access, which every service that logs takes.
                LogHelper.LoggerFactory = provider.GetService<ILoggerFactory>();
                return new DapperService();
            });
            services.AddScoped<IBusinessService, BusinessService>();
            services.AddScoped<ISqlSugarClient>(provider => new SqlSugarClient(ConfigHelper.DbProviderFactory, ConfigHelper.WorkflowConnectionString));
            services.AddScoped(typeof(ISqlSugarRepository<>), typeof(SqlSugarRepository<>));
            services.AddScoped(typeof(IBaseRepository<>), typeof(BaseRepository<>));

            var types = typeof(IAutoDIable).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IAutoDIable).IsAssignableFrom(t));
            foreach (var type in types)
            {
                var lifetime = typeof(IScopedAutoDIable).IsAssignableFrom(type) ? ServiceLifetime.Scoped : ServiceLifetime.Transient;
                foreach (var serviceType in type.GetInterfaces().Where(i => i != typeof(IAutoDIable) && i != typeof(IScopedAutoDIable)))
                {
                    services.Add(new ServiceDescriptor(serviceType, type, lifetime));
                }
            }
            return services;
        }
    }
}
