using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20250618075445_AddPicturesGalleryToApartmentTable")]
    public partial class AddPicturesGalleryToApartmentTable : Migration
    {
    }
}
