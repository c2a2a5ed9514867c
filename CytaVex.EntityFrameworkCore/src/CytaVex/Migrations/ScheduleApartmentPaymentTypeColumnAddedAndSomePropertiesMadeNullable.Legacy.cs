using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using cytaVex.EntityFrameworkCore;

#nullable disable

namespace cytaVex.Migrations
{
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20250117130346_ScheduleApartmentPaymentTypeColumnAddedAndSomePropertiesMadeNullable")]
    /// <inheritdoc />
    public partial class ScheduleApartmentPaymentTypeColumnAddedAndSomePropertiesMadeNullable : Migration
    {
    }
}
