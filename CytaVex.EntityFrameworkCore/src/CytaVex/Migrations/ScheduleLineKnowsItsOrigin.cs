using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260923000134_ScheduleLineKnowsItsOrigin")]
    public partial class ScheduleLineKnowsItsOrigin : Migration
    {
    }
}
