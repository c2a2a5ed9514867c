using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Module Hr — fiche employé dédiée (table hr.Employees + historique des
    /// changements de taux).
    /// </summary>
    public partial class HrEmployees : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops the pay-rate history before the employee table it records changes
            // for, leaving neither table in schema hr.
            migrationBuilder.DropTable(name: "EmployeeRateChanges", schema: "hr");
            migrationBuilder.DropTable(name: "Employees", schema: "hr");
        }
    }
}
