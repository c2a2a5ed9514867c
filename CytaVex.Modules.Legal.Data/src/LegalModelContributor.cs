/*
 * Adds the legal module's entity settings to an Entity Framework Core model when ConfigureModel is
 * called with the builder. It registers indexes, one relationship and a decimal precision. Every
 * index begins with CompanyId, so lookups are scoped by company first.
 */
using CytaVex.Infrastructure;
using CytaVex.Legal;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Modules.Legal.Data;

public sealed class LegalModelContributor : IDbModelContributor
{
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Notary>(b =>
        {
            // Notary names must be unique within a company, but two companies may each have a
            // notary with the same name.
            b.HasIndex(notary => new { notary.CompanyId, notary.Name }).IsUnique();
        });

        modelBuilder.Entity<LegalChain>(b =>
        {
            b.HasIndex(chain => new { chain.CompanyId, chain.ApartmentId });
            b.HasIndex(chain => new { chain.CompanyId, chain.ClientId });

            // WithOne() has no navigation back to the chain, so a step links to it only by
            // LegalChainId. Deleting a chain deletes its steps.
            b.HasMany(chain => chain.Steps)
                .WithOne()
                .HasForeignKey(step => step.LegalChainId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<LegalStep>(b =>
        {
            b.HasIndex(step => new { step.CompanyId, step.LegalChainId, step.Order });
        });

        modelBuilder.Entity<FgcmpiCertificate>(b =>
        {
            b.HasIndex(certificate => new { certificate.CompanyId, certificate.ProjectId });
        });

        modelBuilder.Entity<FgcmpiOverride>(b =>
        {
            b.HasIndex(over => new { over.CompanyId, over.ProjectId });
        });

        modelBuilder.Entity<Mortgage>(b =>
        {
            // Precision 18 with scale 2 allows up to 16 digits before the decimal point and 2
            // after it.
            b.Property(mortgage => mortgage.GuaranteedAmount).HasPrecision(18, 2);
            b.HasIndex(mortgage => new { mortgage.CompanyId, mortgage.ProjectId });
            b.HasIndex(mortgage => new { mortgage.CompanyId, mortgage.ApartmentId });
        });
    }
}
