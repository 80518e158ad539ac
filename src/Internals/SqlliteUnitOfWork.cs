using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Butterfly.Common;

namespace Butterfly.Sqllite.Internals
{
    /// <summary>
    /// This runs the action in a transaction on T, saves T's changes and commits. When the action
    /// throws, the transaction is rolled back and the exception rethrown.
    /// </summary>
    internal sealed class SqlliteUnitOfWork<T> : IUnitOfWork where T : DbContext
    {
        private readonly T _context;

        public SqlliteUnitOfWork(T context)
            => _context = context;

        public async Task ExecuteAsync(Func<Task> action)
        {
            await using var transaction = await _context.Database.BeginTransactionAsync();
            try
            {
                await action();
                await _context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch
            {
                await transaction.RollbackAsync();
                throw;
            }
        }
    }
}
