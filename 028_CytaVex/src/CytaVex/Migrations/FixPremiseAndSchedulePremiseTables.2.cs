using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250501140852_FixPremiseAndSchedulePremiseTables")]
    public partial class FixPremiseAndSchedulePremiseTables : Migration
    {
    }
}
