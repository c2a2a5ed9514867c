using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20241218105344_CashierUpdates")]
    public partial class CashierUpdates : Migration
    {
    }
}
