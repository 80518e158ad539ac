/*
 * Contract for running an async action as a single unit of work against the database.
 */
using System;
using System.Threading.Tasks;

namespace Butterfly.Common
{
    public interface IUnitOfWork
    {
        Task ExecuteAsync(Func<Task> action);
    }
}
