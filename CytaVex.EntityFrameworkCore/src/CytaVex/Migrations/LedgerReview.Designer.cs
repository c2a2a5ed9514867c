using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations;

[DbContext(typeof(PlatformDbContext))]
[Migration("20260827121225_LedgerReview")]
public partial class LedgerReview : Migration
{
}
