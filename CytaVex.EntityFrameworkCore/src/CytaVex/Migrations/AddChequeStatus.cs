using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260809092319_AddChequeStatus")]
    public partial class AddChequeStatus : Migration
    {
    }
}
