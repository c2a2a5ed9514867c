/*
 * Adds EF Core mapping rules for GenericProject: IsOpen gets no column, and three composite
 * indexes are declared.
 */
using CytaVex.GenericProjects;
using Microsoft.EntityFrameworkCore;
using CytaVex.Infrastructure;

namespace CytaVex.Modules.Projects.Data;

public sealed class ProjectsModelContributor : IDbModelContributor
{
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<GenericProject>(b =>
        {
            // Ignore computed properties
            b.Ignore(p => p.IsOpen);

            // Performance indexes
            b.HasIndex(p => new { p.CompanyId, p.Status });
            // Each index leads with CompanyId, so it also serves lookups filtered by company
            // alone.
            b.HasIndex(p => new { p.CompanyId, p.Name });
            b.HasIndex(p => new { p.CompanyId, p.ClientId });
        });
    }
}
