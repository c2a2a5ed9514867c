/*
 * Adds a nullable EmployeeName column to hr.Leaves and fills existing rows from each matching
 * employee's first and last names; Down drops it.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260922101421_LeaveCarriesEmployeeName")]
    public partial class LeaveCarriesEmployeeName : Migration
    {
        /// <summary>
        /// A leave with no matching employee, or with both names null, gets NULL: the names join to
        /// ' ', which trims to '', and NULLIF turns that into NULL.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This must run before the UPDATE below, which writes into this column.
            migrationBuilder.AddColumn<string>(
                name: "EmployeeName",
                schema: "hr",
                table: "Leaves",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            // Historical rows: derive from the joined Employee when it still exists.
            migrationBuilder.Sql(@"UPDATE l
   SET l.EmployeeName =
       NULLIF(LTRIM(RTRIM(ISNULL(e.FirstName, N'') + N' ' + ISNULL(e.LastName, N''))), N'')
  FROM hr.Leaves AS l
  LEFT JOIN hr.Employees AS e ON e.Id = l.EmployeeId;");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored names are lost, and re-applying Up restores them only for employees that
            // still exist.
            migrationBuilder.DropColumn(
                name: "EmployeeName",
                schema: "hr",
                table: "Leaves");
        }
    }
}
