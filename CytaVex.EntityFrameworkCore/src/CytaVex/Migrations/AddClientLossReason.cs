using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260807232039_AddClientLossReason")]
    public partial class AddClientLossReason : Migration
    {
    }
}
