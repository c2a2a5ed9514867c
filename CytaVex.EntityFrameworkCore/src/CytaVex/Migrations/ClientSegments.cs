using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

[DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
[Migration("20260910182038_ClientSegments")]
public partial class ClientSegments : Migration
{
}
