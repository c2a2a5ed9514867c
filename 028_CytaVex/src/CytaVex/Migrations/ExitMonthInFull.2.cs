using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(PlatformDbContext))]
[Microsoft.EntityFrameworkCore.Migrations.Migration("20260824213036_ExitMonthInFull")]
public partial class ExitMonthInFull : Microsoft.EntityFrameworkCore.Migrations.Migration
{
}
}
