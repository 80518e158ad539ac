/*
 * Hosted service that applies pending Entity Framework migrations for T at startup, resolving the
 * context from its own async scope. A migration failure is captured and the scope disposed, then
 * the failure is rethrown with its original stack trace, which stops host startup.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Butterfly.Sqllite.Internals
{
    internal sealed class DatabaseInitializer<T> : IHostedService where T : DbContext
    {
        private readonly IServiceProvider _serviceProvider;

        public DatabaseInitializer(IServiceProvider serviceProvider)
            => _serviceProvider = serviceProvider;

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            await using var scope = _serviceProvider.CreateAsyncScope();
            Exception exception = null;
            try
            {
                // The startup token is passed on so an aborted startup can cancel the migration.
                await scope.ServiceProvider.GetRequiredService<T>().Database.MigrateAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            if (exception is { })
            {
                ExceptionDispatchInfo.Capture(exception).Throw();
            }
        }

        public Task StopAsync(CancellationToken cancellationToken)
            => Task.CompletedTask;
    }
    
}
