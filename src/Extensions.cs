/*
 * Wires a caller's DbContext to SQLite from the sqlLite configuration section. It registers the
 * options, the context, a unit of work, and two hosted services that migrate the schema and then
 * run registered data initializers.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Butterfly.Sqllite.Internals;
using Butterfly.Common;

namespace Butterfly.Sqllite
{
    public static class Extensions
    {
        public static IServiceCollection AddButterflySqllite<T>(this IServiceCollection services, IConfiguration configuration) where T : DbContext
        {

            var section = configuration.GetSection("sqlLite");
            var options = section.BindOptions<SqlliteOptions>();

            services.Configure<SqlliteOptions>(section);

            // Without the section only the options are registered; no context, unit of work or
            // startup services are added.
            if (!section.Exists())
            {
                return services;
            }

            services.AddDbContext<T>(x => x.UseSqlite(options.ConnectionString), ServiceLifetime.Scoped,
                ServiceLifetime.Scoped);
            // The host starts hosted services in registration order, so migration runs before the
            // data initializers.
            services.AddHostedService<DatabaseInitializer<T>>();
            services.AddHostedService<DataInitializer>();
            services.AddScoped<IUnitOfWork, SqlliteUnitOfWork<T>>();

            return services;
        }

        public static IServiceCollection AddInitializer<T>(this IServiceCollection services) where T : class, IDataInitializer
            => services.AddTransient<IDataInitializer, T>();
    }
}
