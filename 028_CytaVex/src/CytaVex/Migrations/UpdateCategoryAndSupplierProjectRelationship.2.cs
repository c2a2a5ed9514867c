using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20250403081757_UpdateCategoryAndSupplierProjectRelationship")]
    public partial class UpdateCategoryAndSupplierProjectRelationship : Migration
    {

    }
}
