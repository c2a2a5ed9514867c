/*
 * Removes duplicate live rows from ai.Embeddings, then enforces one live row per company, entity
 * kind, entity and chunk with a filtered unique index. The delete runs first because building the
 * index would fail while duplicates remain.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PlatformDbContext = CytaVex.EntityFrameworkCore.PlatformDbContext;

#nullable disable

namespace CytaVex.Migrations;

/// <summary>
/// Unicité d'un chunk par entité dans l'index vectoriel.
/// </summary>
[DbContext(typeof(PlatformDbContext))]
[Migration("20260827164923_AiEmbeddingUniqueChunk")]
public partial class AiEmbeddingUniqueChunk : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // nettoyage des doublons éventuels avant la contrainte
        migrationBuilder.Sql(
            """
            ;WITH doubles AS (
                SELECT Id, ROW_NUMBER() OVER (
                    PARTITION BY CompanyId, EntityKind, EntityId, Chunk
                    ORDER BY CreationTime DESC, Id) AS rn
                FROM ai.Embeddings WHERE IsDeleted = 0)
            DELETE FROM ai.Embeddings WHERE Id IN (SELECT Id FROM doubles WHERE rn > 1);
            """);

        // The [IsDeleted] = 0 filter lets soft-deleted rows share a key. Among duplicates, the
        // cleanup above kept the newest CreationTime and broke ties by the lowest Id, so if Ids 7
        // and 4 are both newest, 4 stays.
        migrationBuilder.CreateIndex(
            name: "IX_Embeddings_CompanyId_EntityKind_EntityId_Chunk",
            schema: "ai",
            table: "Embeddings",
            columns: new[] { "CompanyId", "EntityKind", "EntityId", "Chunk" },
            unique: true,
            filter: "[IsDeleted] = 0");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Only the index is dropped. Rows deleted by Up are not restored.
        migrationBuilder.DropIndex(
            name: "IX_Embeddings_CompanyId_EntityKind_EntityId_Chunk",
            schema: "ai",
            table: "Embeddings");
    }
}
