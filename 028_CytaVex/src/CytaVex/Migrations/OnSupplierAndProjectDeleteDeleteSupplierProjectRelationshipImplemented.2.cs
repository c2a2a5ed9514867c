#nullable disable

using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250716134914_OnSupplierAndProjectDeleteDeleteSupplierProjectRelationshipImplemented")]
    public partial class OnSupplierAndProjectDeleteDeleteSupplierProjectRelationshipImplemented : Migration
    {
    }
}
