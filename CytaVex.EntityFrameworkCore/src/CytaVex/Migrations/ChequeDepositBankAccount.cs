/*
 * Adds a nullable BankAccountId column to the cashiers.ChequeDeposits table and removes it again
 * on rollback, as an EF Core migration tied to PlatformDbContext.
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
    [Migration("20260903123633_ChequeDepositBankAccount")]
    public partial class ChequeDepositBankAccount : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable lets existing cheque deposit rows stay valid with no value, and this
            // step creates no foreign key or index.
            migrationBuilder.AddColumn<Guid>(
                name: "BankAccountId",
                table: "ChequeDeposits",
                type: "uniqueidentifier",
                nullable: true,
                schema: "cashiers");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards every stored BankAccountId value.
            migrationBuilder.DropColumn(
                name: "BankAccountId",
                table: "ChequeDeposits",
                schema: "cashiers");
        }
    }
}
