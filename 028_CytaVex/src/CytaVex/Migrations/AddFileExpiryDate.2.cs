using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260809101701_AddFileExpiryDate")]
    public partial class AddFileExpiryDate : Migration
    {
    }
}
