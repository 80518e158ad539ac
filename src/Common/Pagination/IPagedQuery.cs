/*
 * Supplies a requested page number and page size, which the tests pass to PaginateAsync and
 * SkipAndTakeAsync.
 */
namespace Butterfly.Common.Pagination
{
    public interface IPagedQuery<T>
    {
        int Page { get; }
        int Results { get; }
    }
}
