using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260922101421_LeaveCarriesEmployeeName")]
    public partial class LeaveCarriesEmployeeName : Migration
    {
    }
}
