using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250422061728_AddedCashierIdInScheduleApartmentTable")]
    public partial class AddedCashierIdInScheduleApartmentTable : Migration
    {
    }
}
