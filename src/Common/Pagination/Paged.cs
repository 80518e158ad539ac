/*
 * Immutable result of paging a query: one page of items plus the page number, page size, page
 * count and total row count. The private constructor and private init setters leave Create as the
 * only way to build one. Create stores its arguments as given, with no checks between them.
 */
using System.Collections.Generic;

namespace Butterfly.Common.Pagination
{
    public sealed class Paged<T>
    {
        public IEnumerable<T> Items { get; private init; }
        public int CurrentPage { get; private init; }
        public int ResultsPerPage { get; private init; }
        public int TotalPages { get; private init; }
        public int TotalResults { get; private init; }

        private Paged()
        {
        }

        public static Paged<T> Create(IEnumerable<T> items, int currentPage, int resultsPerPage, int totalPages,
            int totalResults)
            => new()
            {
                Items = items,
                CurrentPage = currentPage,
                ResultsPerPage = resultsPerPage,
                TotalPages = totalPages,
                TotalResults = totalResults
            };
    }
}
