using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Tagged MOD_AI, so its recorded id matches the assistant step rather than a history-specific
    /// one.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_AI")]
    public class AlterHistoryTableByAddingDeletedFieldAndEditionTimeField : Migration
    {
    }
}
