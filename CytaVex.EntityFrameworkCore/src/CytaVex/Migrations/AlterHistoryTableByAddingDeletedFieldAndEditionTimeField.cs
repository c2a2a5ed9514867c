using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Tagged with its own id after MOD_AI, so its recorded id follows the assistant step's instead
    /// of matching it.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_AI_AlterHistoryTableByAddingDeletedFieldAndEditionTimeField")]
    public class AlterHistoryTableByAddingDeletedFieldAndEditionTimeField : Migration
    {
    }
}
