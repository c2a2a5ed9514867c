using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(global::CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260809091256_AddCashCountHistory")]
    public partial class AddCashCountHistory : Migration
    {
    }
}
