/*
 * Adds a nullable carrier reference to purchases.SupplierPaymentDues, made of an id plus a type
 * label of up to 50 characters, fills it from ProjectId and indexes it per company. Up adds both
 * columns before the SQL update that writes them, and Down drops the index before the columns it
 * covers.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;


#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260818081301_SupplierPaymentDueCarrier")]
    /// <inheritdoc />
    public partial class SupplierPaymentDueCarrier : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows stay valid, and rows without a ProjectId keep nulls.
            migrationBuilder.AddColumn<Guid>(
                name: "CarrierId",
                schema: "purchases",
                table: "SupplierPaymentDues",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CarrierType",
                schema: "purchases",
                table: "SupplierPaymentDues",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            // Marks each due that has a ProjectId and no CarrierType as carrier 'promotion',
            // copying ProjectId into CarrierId; rows that already have a CarrierType are left as
            // they are.
            migrationBuilder.Sql(
                "UPDATE [purchases].[SupplierPaymentDues] SET [CarrierType] = 'promotion', [CarrierId] = [ProjectId] WHERE [ProjectId] IS NOT NULL AND [CarrierType] IS NULL;");

            migrationBuilder.CreateIndex(
                name: "IX_SupplierPaymentDues_CompanyId_CarrierType_CarrierId",
                schema: "purchases",
                table: "SupplierPaymentDues",
                columns: new[] { "CompanyId", "CarrierType", "CarrierId" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_SupplierPaymentDues_CompanyId_CarrierType_CarrierId",
                schema: "purchases",
                table: "SupplierPaymentDues");

            // Up never changed ProjectId, so dropping these columns loses only the copied values.
            migrationBuilder.DropColumn(
                name: "CarrierId",
                schema: "purchases",
                table: "SupplierPaymentDues");

            migrationBuilder.DropColumn(
                name: "CarrierType",
                schema: "purchases",
                table: "SupplierPaymentDues");
        }
    }
}
