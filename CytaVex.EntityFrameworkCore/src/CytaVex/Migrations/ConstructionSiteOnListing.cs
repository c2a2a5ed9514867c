using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CytaVex.EntityFrameworkCore;

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260816143502_ConstructionSiteOnListing")]
    public partial class ConstructionSiteOnListing : Migration
    {
    }
}
