using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20241216073424_AddBirthDateAndPlaceToClientTable")]
    public partial class AddBirthDateAndPlaceToClientTable : Migration
    {
    }
}
