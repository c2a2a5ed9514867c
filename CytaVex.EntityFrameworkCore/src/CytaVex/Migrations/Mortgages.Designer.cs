using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations;

[DbContext(typeof(PlatformDbContext))]
[Migration("20260826152031_Mortgages")]
public partial class Mortgages : Migration
{
}
