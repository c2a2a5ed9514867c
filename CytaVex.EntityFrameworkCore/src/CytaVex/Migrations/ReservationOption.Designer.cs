using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

[DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
[Migration("20260908221742_ReservationOption")]
public partial class ReservationOption : Migration
{
}
