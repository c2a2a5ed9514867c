/*
 * Declares a migration for PlatformDbContext with an empty class body, so only its id sets its
 * place in the sequence.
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
    /// MOD_ORG is a prefix of this id, so it sorts first; MOD_ORG_AlterConcierge... sorts after
    /// this one because i precedes t.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [MigrationAttribute(@"MOD_ORG_AlignCRECipAndUpdatePPRFees")]
    public class AlignCRECipAndUpdatePPRFees : Migration
    {
    }
}
