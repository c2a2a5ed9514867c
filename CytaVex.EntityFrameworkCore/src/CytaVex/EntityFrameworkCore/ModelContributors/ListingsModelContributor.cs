using CytaVex.Infrastructure;
using CytaVex.Listings;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Modules.Listings.Data;

/// <summary>Configuration EF Core du module Biens (listings) — index, relations (model snapshot).</summary>
public sealed class ListingsModelContributor : IDbModelContributor
{
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Listing>(b =>
        {
            b.HasIndex(l => l.ClientId);
            b.HasIndex(l => l.CompanyId);
            b.HasOne(l => l.Client).WithMany(c => c.Listings).HasForeignKey(l => l.ClientId)
                .OnDelete(DeleteBehavior.NoAction);
            // A listing that still has pieces cannot be deleted in the database.
            b.HasMany(l => l.Pieces).WithOne(p => p.Listing).HasForeignKey(p => p.ListingId)
                .IsRequired().OnDelete(DeleteBehavior.NoAction);
        });

        modelBuilder.Entity<ListingPiece>(b => b.HasIndex(p => p.ListingId));
    }
}
