using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using PlatformDbContext = CytaVex.EntityFrameworkCore.PlatformDbContext;
#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260807221529_AddFollowUpRecurrence")]
    public partial class AddFollowUpRecurrence : Migration
    {
    }
}
