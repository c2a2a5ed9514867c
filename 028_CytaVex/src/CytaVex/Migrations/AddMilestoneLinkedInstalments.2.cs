#nullable disable

using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260814132058_AddMilestoneLinkedInstalments")]
    public partial class AddMilestoneLinkedInstalments : Migration
    {
    }
}
