/*
 * Defines a book entity, an EF Core context that exposes books as the Books set, and a seeder that
 * implements IDataInitializer and fills an empty Books table with four books through the context
 * it is given. Each run of the seeder does one query and at most one save.
 */
using System.Threading.Tasks;
using Butterfly.Sqllite;
using Microsoft.EntityFrameworkCore;

namespace Example
{
    public sealed class Book
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int Year { get; set; }
        public string Shelf { get; set; }
    }

    public sealed class LibraryContext : DbContext
    {
        public LibraryContext(DbContextOptions<LibraryContext> options) : base(options)
        {
        }

        public DbSet<Book> Books { get; set; }
    }

    /// <summary>
    /// This adds a few books, only when the table is empty.
    /// </summary>
    public sealed class LibrarySeeder : IDataInitializer
    {
        private readonly LibraryContext _context;

        public LibrarySeeder(LibraryContext context)
            => _context = context;

        public async Task InitAsync()
        {
            // AnyAsync checks for at least one row. Any existing book, seeded or not, makes the
            // run a no-op, so a second run does not add the four books again.
            if (await _context.Books.AnyAsync())
            {
                return;
            }

            // Ids are left at 0 so the database assigns them on save. PaginationTests counts on
            // exactly these four rows: shelves A and B, and years 1951 to 1989.
            _context.Books.AddRange(
                new Book { Title = "Dune", Year = 1965, Shelf = "B" },
                new Book { Title = "Neuromancer", Year = 1984, Shelf = "A" },
                new Book { Title = "Foundation", Year = 1951, Shelf = "A" },
                new Book { Title = "Hyperion", Year = 1989, Shelf = "B" });
            await _context.SaveChangesAsync();
        }
    }
}
