using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

/// <summary>
/// Réception de marchandise : document métier + lignes, et lien
/// BC → articles stock <i>optionnel</i> sur les lignes de commande. Schéma
/// <c>purchases</c> — création + ajout d'une seule colonne nullable.
/// </summary>
public partial class GoodsReceipts : Migration
{
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Lines are dropped before their receipt documents, so nothing still refers to
        // GoodsReceipts when that table goes.
        migrationBuilder.DropTable(
            name: "GoodsReceiptLines",
            schema: "purchases");

        migrationBuilder.DropTable(
            name: "GoodsReceipts",
            schema: "purchases");

        // Removes the optional article link from order lines; any values stored in it are lost on
        // revert.
        migrationBuilder.DropColumn(
            name: "StockArticleId",
            table: "PurchaseOrderLines",
            schema: "purchases");
    }
}
