using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Platform.Data.ValueConverters;

#nullable disable

#pragma warning disable CA1861 // Avoid constant arrays as arguments

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260827094754_HrEmployees")]
    public partial class HrEmployees : Migration
    {
    }
}
