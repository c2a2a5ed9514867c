/*
 * Rolls back the HR leave schema by dropping both leave tables and the Employees annual leave
 * column in the hr schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
namespace CytaVex.Migrations {
    public partial class HrLeaves : Migration {
        /// <summary>
        /// Rows in the dropped tables and values in the dropped column are lost on rollback.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) {
            migrationBuilder.DropTable(name: "Leaves", schema: "hr");
            migrationBuilder.DropTable(name: "LeaveTypes", schema: "hr");
            migrationBuilder.DropColumn(name: "AnnualLeaveDays", table: "Employees", schema: "hr");
        }
    }
}
