/*
 * Base class for database tests that keeps the host it builds so that Dispose can release it. A
 * test either calls StartAsync, which builds with the default settings and starts, or calls Build
 * with its own settings to inspect a host it never starts. Dispose then releases the host and the
 * SQLite file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Butterfly.Sqllite;
using Example;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Butterfly.Sqllite.Tests
{
    /// <summary>
    /// Each test gets its own SQLite file, and a host that registers the library as a back end does.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        /// <summary>
        /// A fresh GUID for each instance. xUnit creates one instance per test, so parallel tests
        /// never share a file.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.db");
        private IHost _host;

        /// <summary>
        /// Returns a new dictionary on each read, so a test that changes its copy does not affect
        /// later calls.
        /// </summary>
        protected Dictionary<string, string> Settings
            => new() { ["sqlLite:connectionString"] = $"Data Source={_path}" };

        protected IHost Build(Dictionary<string, string> settings, Action<IServiceCollection> configure = null)
        {
            // CreateEmptyApplicationBuilder adds no default configuration sources or logging
            // providers, so only the settings passed in are seen.
            var builder = Host.CreateEmptyApplicationBuilder(new HostApplicationBuilderSettings());
            builder.Configuration.AddInMemoryCollection(settings);
            builder.Services.AddButterflySqllite<LibraryContext>(builder.Configuration);
            // configure runs after the library's registrations, so a test can add seeders or
            // loggers on top of them.
            configure?.Invoke(builder.Services);
            return _host = builder.Build();
        }

        protected async Task<IServiceProvider> StartAsync(Action<IServiceCollection> configure = null)
        {
            await Build(Settings, configure).StartAsync();
            return _host.Services.CreateScope().ServiceProvider;
        }

        public void Dispose()
        {
            _host?.Dispose();
            // Connection pooling keeps the SQLite file open after the host is disposed. Clearing
            // the pools releases it so that File.Delete can remove the file.
            SqliteConnection.ClearAllPools();
            File.Delete(_path);
        }
    }
}
