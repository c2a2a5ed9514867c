using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260920114742_PrintImageLibrary")]
    /// <inheritdoc />
    public partial class PrintImageLibrary : Migration
    {
    }
}
