/*
 * Contract for a seeding step that is registered with AddInitializer and does its work in
 * InitAsync.
 */
using System.Threading.Tasks;

namespace Butterfly.Sqllite
{
    public interface IDataInitializer
    {
        Task InitAsync();
    }
}
