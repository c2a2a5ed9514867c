using Microsoft.EntityFrameworkCore.Migrations;
namespace CytaVex.Migrations;
[Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
[
    Microsoft.EntityFrameworkCore.Migrations.
    MigrationAttribute("20260807232808_AddInteractionPropertyLink")]
public partial class AddInteractionPropertyLink:Microsoft.EntityFrameworkCore.Migrations.Migration
{
}
