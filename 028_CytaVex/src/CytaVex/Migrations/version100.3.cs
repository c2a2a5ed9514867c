using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    public partial class @version100 : Migration
    {
    }
}
