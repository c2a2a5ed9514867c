using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20251108080042_AddClientToListingTable")]
    public partial class AddClientToListingTable : Migration
    {
    }
}
