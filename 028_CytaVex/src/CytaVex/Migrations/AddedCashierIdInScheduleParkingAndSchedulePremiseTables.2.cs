#nullable disable

using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250422064352_AddedCashierIdInScheduleParkingAndSchedulePremiseTables")]
    public partial class AddedCashierIdInScheduleParkingAndSchedulePremiseTables : Migration
    {
    }
}
