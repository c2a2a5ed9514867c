using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20251017073319_AddedSomeRequiredColumnsToListingsTable")]
    public partial class AddedSomeRequiredColumnsToListingsTable : Migration
    {
    }
}
