using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class ReserveCosts : Migration
    {
    }
}
