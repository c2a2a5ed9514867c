/*
 * Maps Reserve for EF Core: IsOpen gets no column, and every composite index starts with
 * CompanyId.
 */
using CytaVex.Infrastructure;
using CytaVex.Sav;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Modules.Sav.Data;

public sealed class SavModelContributor : IDbModelContributor
{
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Reserve>(b =>
        {
            b.Ignore(r => r.IsOpen);
            b.HasIndex(r => new { r.CompanyId, r.PropertyId });
            b.HasIndex(r => new { r.CompanyId, r.Status, r.Severity });
            b.HasIndex(r => new { r.CompanyId, r.ProjectId, r.Status });
            // The filter applies uniqueness only to non-null Numbers, so many reserves in one
            // company may have no Number.
            b.HasIndex(r => new { r.CompanyId, r.Number })
             .IsUnique()
             .HasFilter("[Number] IS NOT NULL");
        });
    }
}
