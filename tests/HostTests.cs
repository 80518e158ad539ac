/*
 * Tests what the library registers and does when the host starts: migration plus seeding, a failed
 * start when the database cannot be opened, registrations when there is no configuration section,
 * and commit and rollback in the unit of work. A private seeder that always throws and a logger
 * provider that records errors support the first test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Butterfly.Common;
using Example;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Xunit;

namespace Butterfly.Sqllite.Tests
{
    public sealed class HostTests : DatabaseTest
    {
        [Fact]
        public async Task StartMigratesAndRunsEverySeederPastOneThatThrows()
        {
            var log = new ErrorLog();
            // ThrowingSeeder is registered before LibrarySeeder. Counting four books afterwards
            // shows that the second seeder still ran and that the start did not fail.
            var services = await StartAsync(x => x.AddSingleton<ILoggerProvider>(log)
                .AddInitializer<ThrowingSeeder>().AddInitializer<LibrarySeeder>());

            Assert.Equal(4, await services.GetRequiredService<LibraryContext>().Books.CountAsync());
            // Exactly one error is logged, and it carries the seeder's exception, so the failure
            // was logged rather than thrown.
            Assert.Equal("seeding failed", Assert.Single(log.Errors).Message);
        }

        [Fact]
        public async Task FailedMigrationStopsStart()
        {
            // The folder does not exist, so SQLite cannot create the file. Unlike a seeder
            // failure, this one is expected to come out of StartAsync as a SqliteException.
            var host = Build(new() { ["sqlLite:connectionString"] = "Data Source=/no/such/folder/library.db" });

            await Assert.ThrowsAsync<SqliteException>(() => host.StartAsync());
        }

        [Fact]
        public void WithoutSectionOnlyOptionsAreRegistered()
        {
            // An empty dictionary leaves no sqlLite section, and the host is built but never
            // started.
            var services = Build(new()).Services;

            // Options are still bound, and ConnectionString reads as an empty string rather than
            // null.
            Assert.Equal(string.Empty, services.GetRequiredService<IOptions<SqlliteOptions>>().Value.ConnectionString);
            Assert.Null(services.GetService<LibraryContext>());
            Assert.Null(services.GetService<IUnitOfWork>());
            // With no hosted service, nothing would migrate or seed even if this host were
            // started.
            Assert.Empty(services.GetServices<IHostedService>());
        }

        [Fact]
        public async Task UnitOfWorkCommitsAndRollsBackWhenTheActionThrows()
        {
            var services = await StartAsync();
            var context = services.GetRequiredService<LibraryContext>();
            var unitOfWork = services.GetRequiredService<IUnitOfWork>();

            await unitOfWork.ExecuteAsync(() =>
            {
                context.Books.Add(new Book { Title = "Kept" });
                return Task.CompletedTask;
            });
            // This action saves inside the transaction and then throws. The saved row must vanish
            // through the rollback, and the same exception type must reach the caller.
            await Assert.ThrowsAsync<InvalidOperationException>(() => unitOfWork.ExecuteAsync(async () =>
            {
                context.Books.Add(new Book { Title = "Lost" });
                await context.SaveChangesAsync();
                throw new InvalidOperationException();
            }));

            // AsNoTracking reads from the database instead of the change tracker, which may still
            // hold the Lost entity after the rollback.
            Assert.Equal(new[] { "Kept" }, await context.Books.AsNoTracking().Select(x => x.Title).ToListAsync());
        }

        private sealed class ThrowingSeeder : IDataInitializer
        {
            public Task InitAsync()
                => throw new InvalidOperationException("seeding failed");
        }

        /// <summary>
        /// Acts as both provider and logger, so every category writes to the same Errors list.
        /// Every level is enabled, but only Error entries are kept, and only their exceptions.
        /// </summary>
        private sealed class ErrorLog : ILoggerProvider, ILogger
        {
            public List<Exception> Errors { get; } = new();

            public ILogger CreateLogger(string categoryName)
                => this;

            public IDisposable BeginScope<TState>(TState state)
                => null;

            public bool IsEnabled(LogLevel logLevel)
                => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
                Func<TState, Exception, string> formatter)
            {
                if (logLevel == LogLevel.Error)
                {
                    Errors.Add(exception);
                }
            }

            public void Dispose()
            {
            }
        }
    }
}
