/*
 * Reverts this migration by removing the EntityCommentMentions and EntityComments tables from the
 * collab schema, dropping the mentions table first and then the comments table, each together with
 * all the rows it holds.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class EntityComments : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "EntityCommentMentions",
                schema: "collab");

            migrationBuilder.DropTable(
                name: "EntityComments",
                schema: "collab");
        }
    }
}
