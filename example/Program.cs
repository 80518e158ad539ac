/*
 * Builds a generic host that points the library at a local example.db file and registers
 * LibraryContext and LibrarySeeder. It then starts the host, adds one book inside a unit of work,
 * and prints the first page of books ordered by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Butterfly.Common;
using Butterfly.Sqllite;
using Example;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

var builder = Host.CreateApplicationBuilder(args);
// HostTests shows that without an sqlLite section, no context, unit of work or hosted service is
// registered, so this entry is needed.
builder.Configuration.AddInMemoryCollection(new Dictionary<string, string>
{
    ["sqlLite:connectionString"] = "Data Source=example.db"
});
// Only warnings and above from Microsoft categories are logged, which hides EF Core's routine SQL
// logging.
builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
builder.Services.AddButterflySqllite<LibraryContext>(builder.Configuration);
builder.Services.AddInitializer<LibrarySeeder>();

using var host = builder.Build();
// The hosted services migrate the database, then run the seeders.
await host.StartAsync();
// Solaris is added to context but saved by ExecuteAsync, so it is only stored if both resolve to
// the same scoped context.
using (var scope = host.Services.CreateScope())
{
    var context = scope.ServiceProvider.GetRequiredService<LibraryContext>();
    await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().ExecuteAsync(() =>
    {
        context.Books.Add(new Book { Title = "Solaris", Year = 1961, Shelf = "C" });
        return Task.CompletedTask;
    });

    // On a fresh database, the four seeded books plus Solaris make 5 rows, which is one page of 5.
    // Every run adds another Solaris to example.db, so later runs show more pages.
    var page = await context.Books.OrderBy(x => x.Id).PaginateAsync(1, 5);
    Console.WriteLine($"Page {page.CurrentPage} of {page.TotalPages} ({page.TotalResults} books):");
    foreach (var book in page.Items)
    {
        Console.WriteLine($"  {book.Title} ({book.Year}), shelf {book.Shelf}");
    }
}

await host.StopAsync();
