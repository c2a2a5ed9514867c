using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace CytaVex.Migrations;

[DbContext(typeof(PlatformDbContext))]
[Migration("20250403054727_AddCategoryInSupplierProjectTable")]
public partial class AddCategoryInSupplierProjectTable : Migration
{
}
