using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;
#nullable disable
namespace CytaVex.Migrations;

/// <summary>
/// Élargit la colonne Purpose de AiUsage à 100 caractères (IA-D-W2-08+09).
/// </summary>
[DbContext(typeof(PlatformDbContext))]
[Migration("20260823100615_AiUsagePurposeWidth")]
public partial class AiUsagePurposeWidth : Migration {
    /// <summary>
    /// Passe Purpose à nvarchar(100).
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) {
        // Widening from 32 to 100 keeps every existing value as it is and leaves the column
        // non-nullable.
        migrationBuilder.AlterColumn<string>("Purpose", "AiUsage", maxLength: 100, nullable: false, oldType: "nvarchar(32)", oldMaxLength: 32);
        migrationBuilder.Sql("UPDATE p SET Purpose = LEFT(p.Purpose, 100) FROM dbo.AiUsage AS p WHERE LEN(p.Purpose) > 100");
    }

    /// <summary>
    /// Rétablit nvarchar(32) et tronque au-delà de 32 caractères (perte de données possible).
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder) {
        // Truncation must run before the column shrinks, because SQL Server refuses to narrow a
        // column while any value is longer than the new size. For example, a 40-character purpose
        // is cut to its first 32 characters.
        migrationBuilder.Sql("UPDATE p SET Purpose = LEFT(p.Purpose, 32) FROM dbo.AiUsage AS p WHERE LEN(p.Purpose) > 32");
        migrationBuilder.AlterColumn<string>("Purpose", "AiUsage", maxLength: 32, nullable: false, oldType: "nvarchar(100)", oldMaxLength: 100);
    }
}
