using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20241204084520_ProfessionAndContactGroupClientsRemoved")]
    public partial class ProfessionAndContactGroupClientsRemoved : Migration
    {
    }
}
