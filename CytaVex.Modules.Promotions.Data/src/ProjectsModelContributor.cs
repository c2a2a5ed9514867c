/*
 * Maps the project entities to the database in a single ConfigureModel pass over the shared
 * ModelBuilder. It covers the project hierarchy (projects, blocs, floors, apartments, premises,
 * parkings), reservation options and policies, unit buyers, payment schedules and pictures. It
 * registers the entities, adds lookup indexes and sets a composite key for the apartment–mode
 * link. Hierarchy and cashier links use NoAction, so deleting a parent never removes its children,
 * while pictures are deleted together with their owner.
 */
namespace CytaVex.Modules.Promotions.Data;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// Lot 2 — promotions, programmes, produits.
/// </summary>
public sealed class ProjectsModelContributor : IDbModelContributor
{
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        // These three entities are only registered, so their keys and columns come from EF Core
        // conventions.
        modelBuilder.Entity<CytaVex.Projects.ApartmentType>();
        modelBuilder.Entity<CytaVex.Projects.ApartmentFacade>();
        modelBuilder.Entity<CytaVex.Projects.ProjectStats>();
            modelBuilder.Entity<CytaVex.Projects.ReservationOption>(b =>
            {
                // Column order matters: a query that filters on CompanyId and Status and then
                // ranges over OptionUntil can seek on this index, but a query on Status alone
                // cannot.
                b.HasIndex(option => new
                {
                    option.CompanyId,
                    option.Status,
                    option.OptionUntil
                });
                // Finds the options held on one unit, identified by the UnitKind and UnitId pair
                // together.
                b.HasIndex(option => new
                {
                    option.UnitKind,
                    option.UnitId
                });
            });
            modelBuilder.Entity<CytaVex.Projects.ReservationPolicy>(b =>
            {
                // The unique index allows at most one policy row per company, so inserting a
                // second row for the same CompanyId fails in the database.
                b.HasIndex(p => p.CompanyId).IsUnique();
            });
            modelBuilder.Entity<CytaVex.Projects.UnitBuyer>(b =>
            {
                b.HasIndex(buyer => new { buyer.CompanyId, buyer.Kind, buyer.PropertyId });
                // Accès 360° « tous les lots d'un client ».
                b.HasIndex(buyer => new { buyer.CompanyId, buyer.ClientId });
                // Precision 5 and scale 2 store values such as 33.33 or 100.00, with a maximum of
                // 999.99.
                b.Property(buyer => buyer.SharePercent).HasPrecision(5, 2);
            });
        // NoAction means a project cannot be deleted while premises still reference it. The same
        // holds for each link below, so rows must be removed bottom-up: apartments, then floors,
        // then blocs, then the project.
        modelBuilder.Entity<CytaVex.Projects.Project>()
            .HasMany(proj => proj.Premises)
            .WithOne(prem => prem.Project)
            .OnDelete(DeleteBehavior.NoAction);
        modelBuilder.Entity<CytaVex.Projects.Project>()
            .HasMany(proj => proj.Parkings)
            .WithOne(park => park.Project)
            .OnDelete(DeleteBehavior.NoAction);
        modelBuilder.Entity<CytaVex.Projects.Project>()
            .HasMany(proj => proj.Blocs)
            .WithOne(blc => blc.Project)
            .OnDelete(DeleteBehavior.NoAction);
        modelBuilder.Entity<CytaVex.Projects.Bloc>()
            .HasMany(blc => blc.Floors)
            .WithOne(flr => flr.Bloc)
            .OnDelete(DeleteBehavior.NoAction);
        modelBuilder.Entity<CytaVex.Projects.Floor>()
            .HasMany(flr => flr.Apartments)
            .WithOne(aprt => aprt.Floor)
            .OnDelete(DeleteBehavior.NoAction);
        // The composite key stops the same apartment–mode pair from being stored twice.
        modelBuilder.Entity<CytaVex.Projects.ApartmentMode>()
            .HasKey(am => new { am.ApartmentId, am.ModeId });

        modelBuilder.Entity<CytaVex.Projects.ApartmentMode>()
            .HasOne(am => am.Apartment)
            .WithMany(a => a.ApartmentModes)
            .HasForeignKey(am => am.ApartmentId)
            .OnDelete(DeleteBehavior.NoAction);

        modelBuilder.Entity<CytaVex.Projects.ApartmentMode>()
            .HasOne(am => am.Mode)
            .WithMany(m => m.AppartmentModes)
            .HasForeignKey(am => am.ModeId)
            .OnDelete(DeleteBehavior.NoAction);

        // This is the same relationship as the ApartmentMode configuration above, seen from the
        // Apartment side with the same navigation and key, so EF Core treats it as one
        // relationship.
        modelBuilder.Entity<CytaVex.Projects.Apartment>()
            .HasMany(a => a.ApartmentModes)
            .WithOne(am => am.Apartment)
            .HasForeignKey(am => am.ApartmentId);
        modelBuilder.Entity<CytaVex.Projects.ScheduleApartment>(b =>
        {
            // IsAwaitingMilestone gets no column and is never read from or written to the
            // database.
            b.Ignore(s => s.IsAwaitingMilestone);
            // Sparse filter: MilestoneId is non-null only on the single schedule row
            // that was generated from each emitted milestone.
            b.HasIndex(s => s.MilestoneId).HasFilter("[MilestoneId] IS NOT NULL");
        });

        // In this one-to-one link the foreign key sits on the schedule row, so EF Core makes
        // CashierId unique and a cashier row can back at most one apartment schedule.
        modelBuilder.Entity<CytaVex.Projects.ScheduleApartment>()
            .HasOne(sa => sa.Cashier)
            .WithOne()
            .HasForeignKey<CytaVex.Projects.ScheduleApartment>(sa => sa.CashierId)
            .OnDelete(DeleteBehavior.NoAction);
        modelBuilder.Entity<CytaVex.Projects.ScheduleParking>()
            .HasOne(sa => sa.Cashier)
            .WithOne()
            .HasForeignKey<CytaVex.Projects.ScheduleParking>(sa => sa.CashierId)
            .OnDelete(DeleteBehavior.NoAction);

        modelBuilder.Entity<CytaVex.Projects.SchedulePremise>()
            .HasOne(sa => sa.Cashier)
            .WithOne()
            .HasForeignKey<CytaVex.Projects.SchedulePremise>(sa => sa.CashierId)
            .OnDelete(DeleteBehavior.NoAction);
        // There is no explicit foreign key here, so EF Core adds a shadow key by convention. The
        // parking and premise mappings below name theirs ParkingId and PremiseId.
        modelBuilder.Entity<CytaVex.Projects.Apartment>()
            .HasMany(a => a.Pictures)
            .WithOne()
            .OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity<CytaVex.Projects.Parking>()
            .HasMany(a => a.Pictures)
            .WithOne()
            .HasForeignKey("ParkingId")
            .OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity<CytaVex.Projects.Premise>()
            .HasMany(a => a.Pictures)
            .WithOne()
            .HasForeignKey("PremiseId")
            .OnDelete(DeleteBehavior.Cascade);
        // The company has no back-navigation, and NoAction blocks deleting a company while
        // projects still point to it.
        modelBuilder.Entity<CytaVex.Projects.Project>()
            .HasOne(c => c.Company)
            .WithMany()
            .HasForeignKey(c => c.CompanyId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
