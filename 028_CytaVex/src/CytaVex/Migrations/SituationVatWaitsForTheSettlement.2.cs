using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

[DbContext(typeof(PlatformDbContext))]
[Migration("20260923074515_SituationVatWaitsForTheSettlement")]
public partial class SituationVatWaitsForTheSettlement : Migration {}
