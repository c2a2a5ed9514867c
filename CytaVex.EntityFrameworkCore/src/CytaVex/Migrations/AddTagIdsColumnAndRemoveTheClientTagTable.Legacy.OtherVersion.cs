/*
 * Builds a migration whose Up step creates a ClientTags join table pairing client ids with tag
 * ids, keyed on the pair and linked to both parent tables with cascading deletes.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddTagIdsColumnAndRemoveTheClientTagTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // No schema is passed here, unlike the principal tables, so ClientTags is created in
            // the default schema.
            migrationBuilder.CreateTable(
            name: "ClientTags",
            columns: table => new
            {
                ClientId = table.Column<long>(nullable: false),
                TagId = table.Column<long>(nullable: false)
            },
            constraints: table =>
            {
                // The composite key on both columns means each client-tag pair can be stored only
                // once.
                table.PrimaryKey(
                    name: "PK_ClientTags",
                    columns: x => new { x.ClientId, x.TagId });

                // Deleting a client row also deletes its ClientTags rows.
                table.ForeignKey(
                    name: "FK_ClientTags_Client_ClientId",
                    column: x => x.ClientId,
                    principalSchema: "clients",
                    principalTable: "Client",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);

                // Deleting a tag likewise deletes every pairing that references it.
                table.ForeignKey(
                    name: "FK_ClientTags_Tags_TagId",
                    column: x => x.TagId,
                    principalSchema: "clients",
                    principalTable: "Tags",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        }
    }
}
