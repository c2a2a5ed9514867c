/*
 * Rolls back this migration by dropping the FixedAssets table in the acc schema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;
using Platform.Data;

#nullable disable

namespace CytaVex.Migrations
{
    public partial class AddFixedAssets : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also discards every row stored in it.
            migrationBuilder.DropTable(name: "FixedAssets", schema: "acc");
        }
    }
}
