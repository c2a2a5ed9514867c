using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace cytaVex.Migrations
{
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20250203061713_AddedIsRemovedColumnToCashierTable")]
    public partial class AddedIsRemovedColumnToCashierTable : Migration
    {
        public AddedIsRemovedColumnToCashierTable()
        {
        }
    }
}
