/*
 * Extension methods that page an IQueryable with Entity Framework's async operators. Each clamps
 * the page to at least 1 and the page size to 1–100, defaulting to 10, then counts and fetches one
 * page as separate queries. PaginateWithSortAsync first builds OrderBy/ThenBy and Where
 * expressions from property names in the filter criteria. The IPagedQuery overloads just forward
 * Page and Results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Butterfly.Common.Pagination;
namespace Butterfly.Sqllite
{
           public static class Pagination
        {
            public static Task<Paged<T>> PaginateAsync<T>(this IQueryable<T> data, IPagedQuery<T> query,
            CancellationToken cancellationToken = default)
            => data.PaginateAsync(query.Page, query.Results, cancellationToken);

            public static async Task<Paged<T>> PaginateAsync<T>(this IQueryable<T> data, int page, int results,
                CancellationToken cancellationToken = default)
            {
                if (page <= 0)
                {
                    page = 1;
                }

                // Zero or negative gives 10 and above 100 gives 100, so 0 becomes 10, 37 stays 37
                // and 250 becomes 100.
                results = results > 0 ? results > 100 ? 100 : results : 10;

                var totalResults = await data.CountAsync(cancellationToken);
                // At or under one page, including zero rows, reports 1 page; otherwise it rounds
                // up, so 25 rows of 10 gives 3.
                var totalPages = totalResults <= results ? 1 : (int) Math.Ceiling((double) totalResults / results);
                // Page 3 of size 10 skips 20 rows; rows come back in whatever order the source
                // query already has.
                var rawResults = await data.Skip((page - 1) * results).Take(results)
                    .ToListAsync(cancellationToken);

                return Paged<T>.Create(rawResults, page, results, totalPages, totalResults);
            }

            public static async Task<Paged<T>> PaginateWithSortAsync<T>(this IQueryable<T> source, FilterCriteria[] filterCriteria, int pageNumber, int pageSize, CancellationToken cancellationToken = default)
            {
                // Sort columns from all criteria are flattened in array order; Item1 names a
                // property of T and Item2 true means ascending.
                var sortColumns = filterCriteria
                    .Where(x => x.SortColumns != null)
                    .SelectMany(x => x.SortColumns)
                    .ToList();

                IQueryable<T> query = source;
                IOrderedQueryable<T> ordered = null;

                foreach (var sortColumn in sortColumns)
                {
                    // Expression.Property throws if T has no property of that name.
                    var property = Expression.Property(Expression.Parameter(typeof(T)), sortColumn.Item1);
                    // Boxing to object lets one lambda type serve columns of any type; the
                    // parameter is taken back from the property access so both share it.
                    var lambda = Expression.Lambda<Func<T, object>>(
                                    Expression.Convert(property, typeof(object)), (ParameterExpression)property.Expression);

                    // A false Item2 sorts descending. The query variable keeps the ordered form so
                    // the filters below build on it.
                    if (!sortColumn.Item2)
                    {
                        // The first column orders the rows and each later one breaks their ties.
                        query = ordered = ordered == null ? query.OrderByDescending(lambda) : ordered.ThenByDescending(lambda);
                    }
                    else
                    {
                        query = ordered = ordered == null ? query.OrderBy(lambda) : ordered.ThenBy(lambda);
                    }
                }

                // Value is converted to the property's own type, so "1950" compares with an int property.
                static Expression ValueOf(MemberExpression property, string value)
                    => Expression.Constant(Convert.ChangeType(value, Nullable.GetUnderlyingType(property.Type) ?? property.Type,
                        CultureInfo.InvariantCulture), property.Type);

                // Only criteria with an Operation are filters, and each adds its own Where, so
                // every filter must hold. Operation names are matched case-sensitively.
                foreach (var item in filterCriteria.Where(x => x.Operation != null)
                 .ToList())
                {
                    var parameter = Expression.Parameter(typeof(T));
                    var propertyFilter = Expression.Property(parameter, item.Property);
                    Expression condition;
                    switch (item.Operation)
                    {
                        case "equals":
                            // ValueOf throws if the text cannot convert to the property type, such
                            // as "abc" for an int property.
                            condition = Expression.Equal(propertyFilter, ValueOf(propertyFilter, item.Value));
                            break;
                        case "greaterthan":
                            condition = Expression.GreaterThan(propertyFilter, ValueOf(propertyFilter, item.Value));
                            break;
                        case "lessthan":
                            condition = Expression.LessThan(propertyFilter, ValueOf(propertyFilter, item.Value));
                            break;
                        case "contains":
                            // The property is turned into text with ToString and then searched for
                            // the raw value, so this works for any property type without
                            // conversion.
                            condition = Expression.Call(Expression.Call(propertyFilter, "ToString", null), "Contains", null,
                                    Expression.Constant(item.Value));
                            break;
                        default:
                            // An unknown operation rejects the whole request before any query
                            // runs.
                            throw new ArgumentException($"Invalid filter operation '{item.Operation}'.");
                    }
                    var lambdaFilter = Expression.Lambda<Func<T, bool>>(condition, parameter);
                    query = query.Where(lambdaFilter);
                }

                // Uses the same clamping as PaginateAsync, applied after sorting and filtering so
                // the counts reflect the filtered rows.
                pageNumber = pageNumber <= 0 ? 1 : pageNumber;
                pageSize = pageSize <= 0 ? 10 : Math.Min(pageSize, 100);

                var totalResults = await query.CountAsync(cancellationToken);
                var totalPages = totalResults <= pageSize ? 1 : (int)Math.Ceiling((double)totalResults / pageSize);
                var result = await query.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync(cancellationToken);

                return Paged<T>.Create(result, pageNumber, pageSize, totalPages, totalResults);
            }

            public static Task<List<T>> SkipAndTakeAsync<T>(this IQueryable<T> data, IPagedQuery<T> query,
                 CancellationToken cancellationToken = default)
            => data.SkipAndTakeAsync(query.Page, query.Results, cancellationToken);

            public static async Task<List<T>> SkipAndTakeAsync<T>(this IQueryable<T> data, int page, int results,
                 CancellationToken cancellationToken = default)
            {
                if (page <= 0)
                {
                    page = 1;
                }

                // Uses the same page and size rules as PaginateAsync but skips the count and
                // returns only the rows.
                results = results > 0 ? results > 100 ? 100 : results : 10;

                return await data.Skip((page - 1) * results).Take(results)
                .ToListAsync(cancellationToken);
            }



        }
}
