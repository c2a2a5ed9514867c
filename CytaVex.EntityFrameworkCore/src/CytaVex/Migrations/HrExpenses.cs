using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Migration : tables des notes de frais, de la politique de dépenses et des catégories —
    /// `hr.Expenses`, `hr.ExpensePolicies`, `hr.ExpenseCategories`.
    /// </summary>
    public partial class HrExpenses : Migration
    {
        /// <summary>
        /// Retour arrière réel : retire les 3 tables hr de cette migration (catégories,
        /// politique, notes de frais).
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each drop also deletes every stored row, so rolling back loses all claim data. If
            // foreign keys link these tables, SQL Server rejects dropping a referenced table
            // before the tables referencing it.
            migrationBuilder.DropTable(name: "ExpenseCategories", schema: "hr");
            migrationBuilder.DropTable(name: "ExpensePolicies", schema: "hr");
            migrationBuilder.DropTable(name: "Expenses", schema: "hr");
        }
    }
}
