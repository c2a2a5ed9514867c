/*
 * EF Core migration that removes the Payment column from the clients.Client table on upgrade and
 * adds it back as a non-nullable float column on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260912092301_DropClientPaymentFossil")]
    public partial class DropClientPaymentFossil : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes every stored Payment value, and Down cannot bring them
            // back.
            migrationBuilder.DropColumn(
                name: "Payment",
                schema: "clients",
                table: "Client");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing rows need a value when it is added; each one
            // gets 0.0 rather than its earlier amount.
            migrationBuilder.AddColumn<double>(
                name: "Payment",
                schema: "clients",
                table: "Client",
                type: "float",
                nullable: false,
                defaultValue: 0.0);
        }
    }
}
