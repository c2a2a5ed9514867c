using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20241205063637_AddTagsRelationShipInClientTableFix")]
    public partial class AddTagsRelationShipInClientTableFix : Migration
    {
    }
}
