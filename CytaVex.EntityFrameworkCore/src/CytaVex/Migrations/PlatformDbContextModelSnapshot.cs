using Microsoft.EntityFrameworkCore.Infrastructure;

namespace CytaVex.Migrations;

internal partial class PlatformDbContextModelSnapshot : ModelSnapshot
{
}
