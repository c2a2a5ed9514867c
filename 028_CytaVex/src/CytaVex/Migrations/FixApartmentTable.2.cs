using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

[DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
[Migration("20250501123356_FixApartmentTable")]
public partial class FixApartmentTable : Migration
{
}
