#pragma warning disable CA1814

using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

[DbContext(typeof(PlatformDbContext))]
[Migration("20260817064545_StandaloneConstructionSite")]
public partial class StandaloneConstructionSite : Migration;
