using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20250117130346_ScheduleApartmentPaymentTypeColumnAddedAndSomePropertiesMadeNullable")]
    public partial class ScheduleApartmentPaymentTypeColumnAddedAndSomePropertiesMadeNullable : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
