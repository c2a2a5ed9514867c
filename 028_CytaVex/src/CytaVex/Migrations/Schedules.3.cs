#nullable disable

namespace cytaVex.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class Schedules : Migration
    {
    }
}
