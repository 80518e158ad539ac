/*
 * Tests the pagination extensions over the four seeded books: page and size rules, multi-column
 * sorting, each filter operation, and rejection of an unknown operation. Each test starts its own
 * host with LibrarySeeder, so the data is those four rows.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Butterfly.Common.Pagination;
using Example;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Butterfly.Sqllite.Tests
{
    public sealed class PaginationTests : DatabaseTest
    {
        /// <summary>
        /// Starts a host with the seeder and returns the Books set of the context from the started
        /// scope.
        /// </summary>
        private async Task<IQueryable<Book>> BooksAsync()
            => (await StartAsync(x => x.AddInitializer<LibrarySeeder>())).GetRequiredService<LibraryContext>().Books;

        [Fact]
        public async Task PageAndSizeRules()
        {
            var books = await BooksAsync();

            // Page 0 and size 0 fall back to page 1 and 10 results, so all 4 books fit on one
            // page.
            var first = await books.PaginateAsync(new Query(0, 0));
            Assert.Equal((1, 10, 1, 4), (first.CurrentPage, first.ResultsPerPage, first.TotalPages, first.TotalResults));
            Assert.Equal(4, first.Items.Count());
            // A page size of 250 is capped at 100.
            Assert.Equal(100, (await books.PaginateAsync(1, 250)).ResultsPerPage);
            // Page 3 with size 3 is past the end: 4 books give 2 pages, so the items are empty
            // while the totals are still reported.
            var pastTheEnd = await books.PaginateAsync(3, 3);
            Assert.Equal((2, 4), (pastTheEnd.TotalPages, pastTheEnd.TotalResults));
            Assert.Empty(pastTheEnd.Items);

            Assert.Equal(4, (await books.SkipAndTakeAsync(new Query(0, 0))).Count);
            // SkipAndTakeAsync applies the same defaults as above. Page 2 with size 3 skips 3
            // books and leaves 1.
            Assert.Single(await books.SkipAndTakeAsync(2, 3));
        }

        [Fact]
        public async Task SortsByEachColumnInTurnAndPages()
        {
            var sort = new FilterCriteria
            {
                SortColumns = new[] { Tuple.Create("Shelf", true), Tuple.Create("Year", false) }
            };

            // Shelf is sorted first, ascending. Year breaks ties, descending. Shelf A gives
            // Neuromancer (1984) before Foundation (1951), shelf B starts with Hyperion (1989),
            // and Dune (1965) falls to page 2.
            var page = await (await BooksAsync()).PaginateWithSortAsync(new[] { sort }, 1, 3);

            Assert.Equal(new[] { "Neuromancer", "Foundation", "Hyperion" }, page.Items.Select(x => x.Title));
            Assert.Equal((2, 4), (page.TotalPages, page.TotalResults));
        }

        /// <summary>
        /// contains matches the year as text, so 1984 and 1989 both contain 98. greaterthan 1980
        /// picks the same two books.
        /// </summary>
        [Theory]
        [InlineData("equals", "1965", "Dune")]
        [InlineData("greaterthan", "1980", "Hyperion,Neuromancer")]
        [InlineData("lessthan", "1960", "Foundation")]
        [InlineData("contains", "98", "Hyperion,Neuromancer")]
        public async Task FiltersMatchTheValue(string operation, string value, string titles)
        {
            var filter = new FilterCriteria { Property = "Year", Operation = operation, Value = value };

            var page = await (await BooksAsync()).PaginateWithSortAsync(new[] { filter }, 1, 10);

            // Titles are sorted before joining, so the check does not depend on the order the
            // query returns them.
            Assert.Equal(titles, string.Join(",", page.Items.Select(x => x.Title).Order()));
            // TotalResults must count only the filtered rows, not all four books.
            Assert.Equal(page.Items.Count(), page.TotalResults);
        }

        [Fact]
        public async Task UnknownOperationIsRejected()
        {
            // like is not one of the operations the tests use, and it must raise
            // ArgumentException.
            var filter = new FilterCriteria { Property = "Year", Operation = "like", Value = "1965" };

            await Assert.ThrowsAsync<ArgumentException>(async () =>
                await (await BooksAsync()).PaginateWithSortAsync(new[] { filter }, 1, 10));
        }

        /// <summary>
        /// A positional record is the smallest IPagedQuery: its Page and Results come from the
        /// constructor arguments.
        /// </summary>
        private sealed record Query(int Page, int Results) : IPagedQuery<Book>;
    }
}
