using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

/// <summary>AddBookingSettlement</summary>
[DbContext(typeof(PlatformDbContext))]
[Migration("20260814212730_AddBookingSettlement")]
public partial class AddBookingSettlement : Migration
{
    /// <summary>Aplica la migración</summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
    }

    /// <summary>Revierte la migración</summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
