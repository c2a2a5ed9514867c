/*
 * Turns the print.PrintTemplate table from templates that point at stored files into rows holding
 * a document key and an inline body. Up deletes every file row a template references, then empties
 * the template table, and only then drops, renames and retypes columns. Down renames the columns
 * back and re-adds the dropped ones, but cannot restore deleted templates or files.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260920110803_DocumentTemplatesReplaceDocxTemplates")]
    public partial class DocumentTemplatesReplaceDocxTemplates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This must run before the template delete, because it finds its targets through
            // PrintTemplate.TemplateFileId; in the other order no template would remain to match
            // and those files would stay behind.
            migrationBuilder.Sql(
                "DELETE f FROM [file].[Files] f\nWHERE EXISTS (SELECT 1 FROM [print].[PrintTemplate] t WHERE t.TemplateFileId = f.Id);");

            // With the table empty, the renames and the non-null AlterColumn calls below meet no
            // existing values.
            migrationBuilder.Sql("DELETE FROM [print].[PrintTemplate];");

            // Safe to drop TemplateFileId only now, since the file delete above reads it.
            migrationBuilder.DropColumn(
                name: "IsDefault",
                table: "PrintTemplate",
                schema: "print");

            migrationBuilder.DropColumn(
                name: "TemplateFileId",
                table: "PrintTemplate",
                schema: "print");

            migrationBuilder.DropColumn(
                name: "TemplateType",
                table: "PrintTemplate",
                schema: "print");

            // The renames keep the existing physical columns; the AlterColumn calls that follow
            // then set their final types, length and nullability.
            migrationBuilder.RenameColumn(
                name: "Name",
                table: "PrintTemplate",
                schema: "print",
                newName: "DocumentKey");

            migrationBuilder.RenameColumn(
                name: "ModuleKey",
                table: "PrintTemplate",
                schema: "print",
                newName: "Body");

            migrationBuilder.AlterColumn<string>(
                name: "Body",
                table: "PrintTemplate",
                schema: "print",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");

            migrationBuilder.AlterColumn<string>(
                name: "DocumentKey",
                table: "PrintTemplate",
                schema: "print",
                type: "nvarchar(128)",
                maxLength: 128,
                nullable: false,
                defaultValue: "");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                name: "DocumentKey",
                table: "PrintTemplate",
                schema: "print",
                newName: "Name");

            migrationBuilder.RenameColumn(
                name: "Body",
                table: "PrintTemplate",
                schema: "print",
                newName: "ModuleKey");

            // Any rows present when Down runs get the default values given here, not the values Up
            // dropped.
            migrationBuilder.AddColumn<bool>(
                name: "IsDefault",
                table: "PrintTemplate",
                schema: "print",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<Guid>(
                name: "TemplateFileId",
                table: "PrintTemplate",
                schema: "print",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // TemplateType comes back nullable, so it needs no default for existing rows.
            migrationBuilder.AddColumn<int>(
                name: "TemplateType",
                table: "PrintTemplate",
                schema: "print",
                type: "int",
                nullable: true);
        }
    }
}
