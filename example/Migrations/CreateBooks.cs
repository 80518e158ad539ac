/*
 * Migration that creates and drops the SQLite table behind LibraryContext's Books set, with one
 * column for each Book property.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Example.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to LibraryContext. The Migration attribute gives
    /// the id that EF Core uses to order migrations and records once this one is applied.
    /// </summary>
    [DbContext(typeof(LibraryContext))]
    [Migration("20261214000000_CreateBooks")]
    internal sealed class CreateBooks : Migration
    {
        /// <summary>
        /// Title and Shelf accept NULL, which the tests rely on when they insert books that set
        /// only Title. Id is the autoincrement primary key.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
            => migrationBuilder.CreateTable(
                name: "Books",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false).Annotation("Sqlite:Autoincrement", true),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    Year = table.Column<int>(type: "INTEGER", nullable: false),
                    Shelf = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Books", x => x.Id));

        /// <summary>
        /// Down drops the whole table, so rolling back discards every book.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
            => migrationBuilder.DropTable(name: "Books");
    }
}
