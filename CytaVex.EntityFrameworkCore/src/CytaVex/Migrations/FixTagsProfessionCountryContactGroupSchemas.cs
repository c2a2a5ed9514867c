/*
 * Adds a link table that pairs Client rows with Tag rows, both in the "clients" schema; each row
 * joins one client to one tag, and deleting either side removes its link rows.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    public partial class FixTagsProfessionCountryContactGroupSchemas : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "ClientTag",
                columns: table => new
                {
                    GroupId = table.Column<long>(type: "bigint", nullable: false),
                    TagsId = table.Column<long>(type: "bigint", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows each client–tag pair only once, so inserting a
                    // duplicate pair fails.
                    table.PrimaryKey("PK_ClientTag", x => new { x.GroupId, x.TagsId });
                    // GroupId holds a Client's Id; cascade drops all of that client's tag links
                    // when the client is deleted.
                    table.ForeignKey(
                        name: "FK_ClientTag_Client_GroupId",
                        column: x => x.GroupId,
                        principalSchema: "clients",
                        principalTable: "Client",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a tag likewise removes its links to every client.
                    table.ForeignKey(
                        name: "FK_ClientTag_Tag_TagsId",
                        column: x => x.TagsId,
                        principalSchema: "clients",
                        principalTable: "Tag",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
