using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddedProfilePictureIdColumnInClientsTable : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
