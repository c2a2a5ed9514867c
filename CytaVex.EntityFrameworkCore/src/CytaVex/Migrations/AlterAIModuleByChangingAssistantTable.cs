/*
 * Declares a PlatformDbContext migration under the short id MOD_AI, with an empty class body.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// MOD_AI is a prefix of MOD_AI_AlterHistoryTable..., so this id is ordered ahead of that one.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_AI")]
    public class AlterAIModuleByChangingAssistantTable : Migration
    {
    }
}
