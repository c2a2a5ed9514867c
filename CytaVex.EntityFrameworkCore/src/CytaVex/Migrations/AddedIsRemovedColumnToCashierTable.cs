#nullable disable

using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable enable

namespace CytaVex.Migrations;

[DbContext(typeof(PlatformDbContext))]
[Migration("20250203061713_AddedIsRemovedColumnToCashierTable")]
public partial class AddedIsRemovedColumnToCashierTable : Migration
{
}
