#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;


namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class MadeDateNullableOnUsersTable : Migration
    {
    }
}
