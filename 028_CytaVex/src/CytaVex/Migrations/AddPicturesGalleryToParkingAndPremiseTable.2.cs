using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

/// <inheritdoc />
[DbContext(typeof(PlatformDbContext))]
[Migration("20250618082543_AddPicturesGalleryToParkingAndPremiseTable")]
public partial class AddPicturesGalleryToParkingAndPremiseTable : Migration
{
}
