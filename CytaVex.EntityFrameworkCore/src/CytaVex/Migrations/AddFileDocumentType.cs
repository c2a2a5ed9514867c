/*
 * Adds an optional string column, DocumentType, to the Files table in the file schema, and removes
 * it when the migration is reverted. The attributes bind it to PlatformDbContext.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    [DbContext( typeof( PlatformDbContext ) )]
    [Migration( "20260804185648_AddFileDocumentType" )]
    public partial class AddFileDocumentType : Migration
    {
        protected override void Up( MigrationBuilder migrationBuilder )
        {
            // The column is nullable, so existing rows need no default value when it is added.
            migrationBuilder.AddColumn<string>(
                name: "DocumentType",
                table: "Files",
                type: "nvarchar(max)",
                schema: "file",
                nullable: true );
        }

        protected override void Down( MigrationBuilder migrationBuilder )
        {
            // Dropping the column discards any document types stored since Up ran.
            migrationBuilder.DropColumn(
                name: "DocumentType",
                table: "Files",
                schema: "file" );
        }
    }
}
