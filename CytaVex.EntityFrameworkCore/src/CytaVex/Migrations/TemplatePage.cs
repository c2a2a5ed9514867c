#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

[DbContext(typeof(PlatformDbContext))]
[Migration("20260920133125_TemplatePage")]
public partial class TemplatePage : Migration
{
}
