using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    public partial class HrHolidaysRibAndLeaveReason : Migration
    {
    }
}
