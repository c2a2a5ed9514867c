using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Its own id, after MOD_FINANCEMENT of the earlier funding step; EF Core orders by id string.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_FINANCEMENT_AlterTypeOfFundingsForAddingSiretSirenSirtFieldsAndCreatedOtherContactsTableForFinancingModule")]
    public class AlterTypeOfFundingsForAddingSiretSirenSirtFieldsAndCreatedOtherContactsTableForFinancingModule : Migration
    {
    }
}
