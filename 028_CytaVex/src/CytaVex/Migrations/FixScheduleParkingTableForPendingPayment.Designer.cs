using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250502115751_FixScheduleParkingTableForPendingPayment")]
    public partial class FixScheduleParkingTableForPendingPayment : Migration
    {
    }
}
