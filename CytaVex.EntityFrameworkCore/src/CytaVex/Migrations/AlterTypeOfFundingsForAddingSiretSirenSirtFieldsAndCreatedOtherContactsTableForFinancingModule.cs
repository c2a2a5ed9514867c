using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Same MOD_FINANCEMENT id as the earlier funding step; EF Core orders by id string.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_FINANCEMENT")]
    public class AlterTypeOfFundingsForAddingSiretSirenSirtFieldsAndCreatedOtherContactsTableForFinancingModule : Migration
    {
    }
}
