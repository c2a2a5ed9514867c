#nullable disable

namespace CytaVex.Migrations
{
    using System.Diagnostics.CodeAnalysis;

    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    using CytaVex.EntityFrameworkCore;
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260910170146_GoodsReceipts")]
    public partial class GoodsReceipts : Migration
    {
    }
}
