using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using cytaVex.EntityFrameworkCore;

#nullable disable

namespace cytaVex.Migrations;

[DbContext(typeof(cytaVexDbContext))]
[Migration("20241203093017_AddFilesTable")]
public partial class AddFilesTable : Migration
{
}
