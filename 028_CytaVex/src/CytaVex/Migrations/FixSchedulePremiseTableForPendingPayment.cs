#nullable disable

using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250502114955_FixSchedulePremiseTableForPendingPayment")]
    public partial class FixSchedulePremiseTableForPendingPayment : Migration
    {
    }
}
