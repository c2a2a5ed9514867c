/*
 * Adds the client mappings to a shared EF Core model: ConfigureModel sets Client's relationships,
 * delete behaviour, decimal precision and indexes on the given ModelBuilder. Tag is only
 * registered, so it is mapped by convention.
 */
using CytaVex.Clients;
using CytaVex.Company;
using CytaVex.Infrastructure;
using CytaVex.Projects;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Modules.Clients.Data;

public sealed class ClientsModelContributor : IDbModelContributor
{
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Tag>();

        // With NoAction, deleting a Client does not remove or null its apartments, parkings,
        // premises or stats, and the database rejects the delete while such rows still point to
        // it.
        modelBuilder.Entity<Client>()
            .HasMany(clt => clt.Apartments)
            .WithOne(aprt => aprt.Client)
            .OnDelete(DeleteBehavior.NoAction);

        modelBuilder.Entity<Client>()
            .HasMany(clt => clt.Parkings)
            .WithOne(aprt => aprt.Client)
            .OnDelete(DeleteBehavior.NoAction);

        modelBuilder.Entity<Client>()
        .HasMany(clt => clt.Premises)
        .WithOne(aprt => aprt.Client)
        .OnDelete(DeleteBehavior.NoAction);

        modelBuilder.Entity<Client>()
            .HasOne(cl => cl.ClientStats)
            .WithOne(cs => cs.Client)
            .HasForeignKey<ClientStats>(cs => cs.ClientId)
            .OnDelete(DeleteBehavior.NoAction);

        // Deleting a Group or Profession keeps its clients and sets their GroupId or ProfessionId
        // to null.
        modelBuilder.Entity<Client>()
            .HasOne(c => c.Group)
            .WithMany(g => g.Clients)
            .HasForeignKey(c => c.GroupId)
            .OnDelete(DeleteBehavior.SetNull);

        modelBuilder.Entity<Client>()
            .HasOne(c => c.Profession)
            .WithMany(g => g.Clients)
            .HasForeignKey(c => c.ProfessionId)
            .OnDelete(DeleteBehavior.SetNull);

        // WithMany() without an argument leaves no back-navigation to clients, and the links live
        // only in the named join table.
        modelBuilder.Entity<Client>()
            .HasMany(c => c.CancelledApartments)
            .WithMany()
            .UsingEntity(j => j.ToTable("CancelledClientApartments"));

        modelBuilder.Entity<Client>()
            .HasMany(c => c.CancelledPremises)
            .WithMany()
            .UsingEntity(j => j.ToTable("CancelledClientPremises"));

        modelBuilder.Entity<Client>()
            .HasMany(c => c.CancelledParkings)
            .WithMany()
            .UsingEntity(j => j.ToTable("CancelledClientParkings"));

        modelBuilder.Entity<Client>()
            .HasOne(c => c.Company)
            .WithMany()
            .HasForeignKey(c => c.CompanyId)
            .OnDelete(DeleteBehavior.NoAction);

        // Precision 18, scale 2 holds up to 16 digits before the point and two after, e.g.
        // 1234567.89.
        modelBuilder.Entity<Client>().Property(c => c.BudgetMin).HasPrecision(18, 2);
        modelBuilder.Entity<Client>().Property(c => c.BudgetMax).HasPrecision(18, 2);

        // HasFilter(null) applies no filter, so every row is indexed, and with CompanyId first,
        // per-company lookups by date can use it.
        modelBuilder.Entity<Client>()
            .HasIndex(c => new { c.CompanyId, c.NextFollowUpDate })
            .HasFilter(null);

        modelBuilder.Entity<Client>().HasIndex(c => new { c.CompanyId, c.Status });
    }
}
