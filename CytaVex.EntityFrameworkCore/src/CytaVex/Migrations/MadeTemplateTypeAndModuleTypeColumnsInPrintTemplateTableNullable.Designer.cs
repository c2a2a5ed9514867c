using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250917085901_MadeTemplateTypeAndModuleTypeColumnsInPrintTemplateTableNullable")]
    public partial class MadeTemplateTypeAndModuleTypeColumnsInPrintTemplateTableNullable : Migration
    {
    }
}
