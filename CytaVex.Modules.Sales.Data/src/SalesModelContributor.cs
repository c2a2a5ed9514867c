/*
 * Configures the Entity Framework Core model for the sales entities through the shared
 * ModelBuilder: company-scoped indexes for lookups, uniqueness rules, and a cascading
 * price-list-to-lines relationship.
 */
using CytaVex.Infrastructure;
using CytaVex.Sales;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Modules.Sales.Data;

public sealed class SalesModelContributor : IDbModelContributor
{
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Quote>(b =>
        {
            b.HasIndex(q => new { q.CompanyId, q.Status });
            b.HasIndex(q => new { q.CompanyId, q.ClientId });
            b.HasIndex(q => new { q.CompanyId, q.PropertyKind, q.PropertyId });
            // Uniqueness applies only to rows with a Number, so any number of unnumbered quotes
            // may coexist within one company.
            b.HasIndex(q => new { q.CompanyId, q.Number }).IsUnique().HasFilter("[Number] IS NOT NULL");
        });

        modelBuilder.Entity<PriceList>(b =>
        {
            // Deleting a price list deletes its lines with it.
            b.HasMany(p => p.Lines).WithOne(l => l.PriceList).HasForeignKey(l => l.PriceListId).OnDelete(DeleteBehavior.Cascade);
            b.HasIndex(p => new { p.CompanyId, p.ProjectId, p.StartDate });
        });

        modelBuilder.Entity<RoleDiscountCap>(b =>
        {
            // Allows at most one cap per role in each company.
            b.HasIndex(c => new { c.CompanyId, c.RoleId }).IsUnique();
        });

        modelBuilder.Entity<Commission>(b =>
        {
            b.HasIndex(c => new { c.CompanyId, c.SellerUserId, c.Status });
            b.HasIndex(c => new { c.CompanyId, c.PropertyKind, c.PropertyId });
        });

        modelBuilder.Entity<CommissionRate>(b =>
        {
            // Allows one rate per seller and property kind in each company.
            b.HasIndex(r => new { r.CompanyId, r.SellerUserId, r.PropertyKind }).IsUnique();
        });
    }
}
