/*
 * Reverses this migration by dropping two tables, the early-repayment table first and then the
 * loan table.
 */
namespace CytaVex.Migrations
{
    public partial class CompanyLoans : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "LoanEarlyRepayments");
            migrationBuilder.DropTable(name: "Loans");
        }
    }
}
