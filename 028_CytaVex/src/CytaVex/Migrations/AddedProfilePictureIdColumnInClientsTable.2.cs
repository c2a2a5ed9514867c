#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CS8981
namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(
        typeof(global::CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.Migration("20241203103046_AddedProfilePictureIdColumnInClientsTable")]
    public partial class AddedProfilePictureIdColumnInClientsTable : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
#pragma warning restore CS8981
