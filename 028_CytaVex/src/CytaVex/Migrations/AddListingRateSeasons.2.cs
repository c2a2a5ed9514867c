using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddListingRateSeasons : Migration
    {
    }
}
