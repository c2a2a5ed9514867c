using CytaVex.Crm;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Modules.Crm.Data;

/// <summary>
/// EF model configuration for the CRM module. Relations both toward
/// Crm-owned entities AND toward core entities (Client, Supplier,
/// Company) are configured here — FK ownership in EF is per child,
/// so the module owning the child can target core parents freely.
/// </summary>
public sealed class CrmModelContributor : IDbModelContributor
{
    /// <summary>
    /// Called once while the shared model is built; keys, relations and indexes here end up in
    /// migrations.
    /// </summary>
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<DealProperty>(b =>
        {
            b.HasOne<Deal>(l => l.Deal)
             .WithMany()
             .HasForeignKey(l => l.DealId)
             .OnDelete(DeleteBehavior.Cascade); // pipeline link dies with its deal
            // Supports looking up which deals link a given property within a company.
            b.HasIndex(l => new { l.CompanyId, l.PropertyKind, l.PropertyId });
            b.HasIndex(l => new { l.CompanyId, l.DealId });
        });

        modelBuilder.Entity<EmailCampaign>(b =>
        {
            b.HasIndex(c => new { c.CompanyId, c.Status });
        });

        modelBuilder.Entity<EmailCampaignRecipient>(b =>
        {
            b.HasOne<EmailCampaign>(r => r.Campaign)
                .WithMany()
                .HasForeignKey(r => r.CampaignId)
                .OnDelete(DeleteBehavior.Cascade); // recipients die with their campaign
            b.HasIndex(r => new { r.CampaignId, r.Status });
        });

        modelBuilder.Entity<ClientSegment>(b =>
        {
            b.HasIndex(s => new { s.CompanyId, s.Order });
            b.HasIndex(s => new { s.CompanyId, s.PresetKey });
        });

        modelBuilder.Entity<SmtpSettings>();

        modelBuilder.Entity<EmailTemplate>(b =>
        {
            // One saved template per (Key, owner). The filtered DB index enforces it.
            b.HasIndex(t => new { t.CompanyId, t.Key })
                .IsUnique()
                .HasFilter("[Key] <> ''"); // rows with an empty Key are not constrained
        });

        modelBuilder.Entity<EmailLogEntry>(b =>
        {
            b.HasIndex(e => new { e.CompanyId, e.SentAt });
        });

        // Interactions: party (Client/Supplier) is the aggregate root,
        // so the module contributes the relations onto core entities.
        modelBuilder.Entity<PartyInteraction>(b =>
        {
            b.HasOne<CytaVex.Clients.Client>(i => i.Client)
                .WithMany(c => c.Interactions)
                .HasForeignKey(i => i.ClientId)
                .OnDelete(DeleteBehavior.Cascade); // interactions die with their client
            b.HasOne<CytaVex.Suppliers.Supplier>(i => i.Supplier)
                .WithMany(s => s.Interactions)
                .HasForeignKey(i => i.SupplierId)
                .OnDelete(DeleteBehavior.Cascade); // interactions die with their supplier
            // NoAction here and on Deal: the row already cascades from its client or supplier, and
            // a second cascade path from Company could be refused by SQL Server as multiple
            // cascade paths, so deleting a company first needs these rows removed.
            b.HasOne<CytaVex.Company.Company>(i => i.Company)
                .WithMany()
                .HasForeignKey(i => i.CompanyId)
                .OnDelete(DeleteBehavior.NoAction);
            // Supports listing a party's interactions in time order; the supplier index does the
            // same.
            b.HasIndex(i => new { i.ClientId, i.OccurredAt });
            b.HasIndex(i => new { i.SupplierId, i.OccurredAt });
        });

        modelBuilder.Entity<LeadScore>(b =>
        {
            // At most one score per (CompanyId, DealId); a second insert for the same pair fails
            // at save time, so writers must update the existing row.
            b.HasIndex(score => new { score.CompanyId, score.DealId }).IsUnique();
        });

        modelBuilder.Entity<Deal>(b =>
        {
            b.HasOne<CytaVex.Clients.Client>(d => d.Client)
                .WithMany()
                .HasForeignKey(d => d.ClientId)
                .OnDelete(DeleteBehavior.Cascade); // a deal only exists with its client
            b.HasOne<CytaVex.Company.Company>(d => d.Company)
                .WithMany()
                .HasForeignKey(d => d.CompanyId)
                .OnDelete(DeleteBehavior.NoAction);
            b.HasIndex(d => d.ClientId);
            b.HasIndex(d => d.Stage);
            // Stored as decimal(18,2): 16 integer digits and 2 decimals, so 1234.567 is saved as
            // 1234.57 and larger magnitudes overflow.
            b.Property(d => d.Amount).HasPrecision(18, 2);
        });

        modelBuilder.Entity<ClientTag>(b =>
        {
            // Composite key makes a client-tag pair unique; tagging a client twice with the same
            // tag violates the key. TagId has no relation here, so its index is added separately.
            b.HasKey(t => new { t.ClientId, t.TagId });
            b.HasOne<CytaVex.Clients.Client>(t => t.Client)
                .WithMany()
                .HasForeignKey(t => t.ClientId)
                .OnDelete(DeleteBehavior.Cascade);
            b.HasIndex(t => t.TagId);
        });

        modelBuilder.Entity<SupplierTag>(b =>
        {
            b.HasKey(t => new { t.SupplierId, t.TagId });
            b.HasOne<CytaVex.Suppliers.Supplier>(t => t.Supplier)
                .WithMany()
                .HasForeignKey(t => t.SupplierId)
                .OnDelete(DeleteBehavior.Cascade);
            b.HasIndex(t => t.TagId);
        });
    }
}
