/*
 * Adds an optional DecisionNote text column, up to 300 characters, to the hr.Expenses table, and
 * drops it on rollback.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260905163528_ExpenseDecisionNote")]
    public partial class ExpenseDecisionNote : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing expense rows need no default value.
            migrationBuilder.AddColumn<string>(
                name: "DecisionNote",
                schema: "hr",
                table: "Expenses",
                type: "nvarchar(300)",
                maxLength: 300,
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any notes already stored in it.
            migrationBuilder.DropColumn(
                name: "DecisionNote",
                schema: "hr",
                table: "Expenses");
        }
    }
}
