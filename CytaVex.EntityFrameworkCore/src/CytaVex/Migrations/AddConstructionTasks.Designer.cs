using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260812072945_AddConstructionTasks")]
    public partial class AddConstructionTasks : Migration
    {
    }
}
