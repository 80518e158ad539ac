/*
 * Holds the SQLite connection string bound from the sqlLite section.
 */
namespace Butterfly.Sqllite
{
    public sealed class SqlliteOptions
    {
        public string ConnectionString { get; set; } = string.Empty;
    }
}
