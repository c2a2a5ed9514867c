using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVex.EntityFrameworkCore.cytaVexDbContext))]
    [Migration("20241218105344_CashierUpdates")]
    public partial class CashierUpdates : Migration
    {
    }
}
