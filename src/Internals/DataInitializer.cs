/*
 * Hosted service that, at startup, resolves every registered IDataInitializer in a fresh async
 * scope and awaits each InitAsync in turn. A failing initializer is logged and skipped so the rest
 * still run. Only a failure outside the per-initializer catch, such as resolving the services, is
 * held and rethrown after the scope is disposed.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Butterfly.Sqllite.Internals
{
    internal sealed class DataInitializer : IHostedService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<DataInitializer> _logger;

        public DataInitializer(IServiceProvider serviceProvider, ILogger<DataInitializer> logger)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // The scope lets scoped services such as the DbContext be resolved from this singleton
            // hosted service.
            await using var scope = _serviceProvider.CreateAsyncScope();
            Exception exception = null;
            try
            {
                var initializers = scope.ServiceProvider.GetServices<IDataInitializer>();
                foreach (var initializer in initializers)
                {
                    try
                    {
                        _logger.LogInformation($"Running the initializer: {initializer.GetType().Name}...");
                        await initializer.InitAsync();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            if (exception is { })
            {
                // Rethrowing through ExceptionDispatchInfo keeps the original stack trace and
                // fails host startup.
                ExceptionDispatchInfo.Capture(exception).Throw();
            }
        }

        public Task StopAsync(CancellationToken cancellationToken)
            => Task.CompletedTask;
    }
}
