/*
 * Schema migration for the platform database context: Up adds three nullable columns to
 * suppliers.Supplier and one nullable uniqueidentifier column to crm.PartyInteractions, and Down
 * drops exactly those four columns, so the two methods undo each other. The id string in the
 * Migration attribute orders this step among the context's migrations.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260807193506_AddSupplierRatingAndInteractionAttachment")]
    public partial class AddSupplierRatingAndInteractionAttachment : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every added column is nullable, so existing rows get NULL and no default value is
            // needed.
            migrationBuilder.AddColumn<string>(
                name: "ContractNotes",
                table: "Supplier",
                schema: "suppliers",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "PaymentTermsDays",
                table: "Supplier",
                schema: "suppliers",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Rating",
                table: "Supplier",
                schema: "suppliers",
                type: "int",
                nullable: true);

            // Stored as a plain uniqueidentifier; this migration creates no index or foreign key
            // for it.
            migrationBuilder.AddColumn<Guid>(
                name: "AttachmentId",
                table: "PartyInteractions",
                schema: "crm",
                type: "uniqueidentifier",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any data already stored in them when Down runs.
            migrationBuilder.DropColumn(
                name: "ContractNotes",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "PaymentTermsDays",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "Rating",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "AttachmentId",
                table: "PartyInteractions",
                schema: "crm");
        }
    }
}
