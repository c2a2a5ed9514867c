using CytaVex.Infrastructure;
using CytaVex.Rentals;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Modules.Rentals.Data;

/// <summary>EF config for the Rentals module. Decimal precision for money and percents;
/// lookup indexes; one charge settlement per lease and period; inspection rooms cascade
/// with their inspection and rents with their lease.</summary>
public sealed class RentalsModelContributor : IDbModelContributor
{
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        // A Lease stores decimal money + percents → explicit precision.
        modelBuilder.Entity<Lease>(b =>
        {
            b.HasIndex(l => new { l.CompanyId, l.Status });
            b.HasIndex(l => new { l.CompanyId, l.TenantId });
            // An ignored member has no column, so a query that filters or sorts on it cannot be
            // translated to SQL.
            b.Ignore(l => l.EndDate); // not mapped

            // Precision 18 with scale 2 keeps whole cents. For example, 1250.505 is stored with
            // two decimals and the third digit is lost.
            b.Property(l => l.MonthlyRent).HasPrecision(18, 2);
            b.Property(l => l.MonthlyCharges).HasPrecision(18, 2);
            b.Property(l => l.DepositAmount).HasPrecision(18, 2);
            b.Property(l => l.DepositMonths).HasPrecision(18, 2);
            // Precision 9 with scale 4 allows up to 99999.9999, so a rate such as 2.3456 percent
            // is stored exactly.
            b.Property(l => l.AnnualIndexationPercent).HasPrecision(9, 4);
        });

        // Amendments are looked up by lease and effective date, and by status.
        modelBuilder.Entity<LeaseAmendment>(b =>
        {
            b.HasIndex(x => new { x.CompanyId, x.LeaseId, x.EffectiveDate });
            b.HasIndex(x => new { x.CompanyId, x.Status });
        });

        // Rooms are children of the inspection (FK + cascade delete).
        modelBuilder.Entity<LeaseInspection>(b =>
        {
            // WithOne() has no navigation, so a room reaches its inspection only through
            // InspectionId. Deleting an inspection removes its rooms in the database and in
            // tracked entities alike.
            b.HasMany(i => i.Rooms).WithOne().HasForeignKey(room => room.InspectionId).OnDelete(DeleteBehavior.Cascade);
            b.HasIndex(i => new { i.LeaseId, i.Kind });
        });

        // Rent schedule, deleted with its lease. Per-lease lookups filter (LeaseId, DueDate),
        // the company-wide scan (CompanyId, Status, DueDate). Remaining is computed (not mapped).
        modelBuilder.Entity<LeaseRent>(b =>
        {
            // Deleting a lease also deletes its whole rent schedule, paid rows included.
            b.HasOne(r => r.Lease).WithMany(l => l.Rents).HasForeignKey(r => r.LeaseId).OnDelete(DeleteBehavior.Cascade);
            b.HasIndex(r => new { r.LeaseId, r.DueDate });
            b.HasIndex(r => new { r.CompanyId, r.Status, r.DueDate });
            // Remaining exists only in memory. Queries must filter on Amount and PaidAmount
            // instead.
            b.Ignore(r => r.Remaining);

            b.Property(r => r.Amount).HasPrecision(18, 2);
            b.Property(r => r.PaidAmount).HasPrecision(18, 2);
        });

        // Listing-scoped periodic charges, indexed by (CompanyId, ListingId, PeriodStart).
        modelBuilder.Entity<RentalCharge>(b =>
        {
            b.HasIndex(c => new { c.CompanyId, c.ListingId, c.PeriodStart });
            b.Property(c => c.Amount).HasPrecision(18, 2);
        });

        // Unique (LeaseId, PeriodStart, PeriodEnd) — one settlement per lease and period.
        // Balance/IsCredit are computed (not mapped).
        modelBuilder.Entity<ChargeSettlement>(b =>
        {
            b.Ignore(s => s.Balance);
            b.Ignore(s => s.IsCredit);
            // A second settlement with the same lease and the same start and end dates is rejected
            // by the database on save. A period that differs by a single day from an existing one
            // is still accepted.
            b.HasIndex(s => new { s.LeaseId, s.PeriodStart, s.PeriodEnd }).IsUnique();

            b.Property(s => s.RealShare).HasPrecision(18, 2);
            b.Property(s => s.CollectedAdvance).HasPrecision(18, 2);
            b.Property(s => s.SharePercent).HasPrecision(9, 4);
        });

        // Indexed by owner and date, and by rent. SignedAmount is computed (not mapped).
        modelBuilder.Entity<OwnerLedgerEntry>(b =>
        {
            b.HasIndex(e => new { e.CompanyId, e.OwnerId, e.Date });
            b.HasIndex(e => new { e.CompanyId, e.LeaseRentId });
            b.Ignore(e => e.SignedAmount);

            b.Property(e => e.Amount).HasPrecision(18, 2);
            b.Property(e => e.FeePercent).HasPrecision(9, 4);
        });
    }
}
