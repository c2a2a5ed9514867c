using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Its own id, after MOD_SAV of the after-sales step, despite touching bank tables.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_SAV_AddLegalEntityIdAndLegalEntityBranchIdFieldsInBankTables")]
    public class AddLegalEntityIdAndLegalEntityBranchIdFieldsInBankTables : Migration
    {
    }
}
