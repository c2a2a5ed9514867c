#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20250917083311_AddModuleTypeColumnInPrintTemplateTable")]
    public partial class AddModuleTypeColumnInPrintTemplateTable : Migration
    {
    }
}
