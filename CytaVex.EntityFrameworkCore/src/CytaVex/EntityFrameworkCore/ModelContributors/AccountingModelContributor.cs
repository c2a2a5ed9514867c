using CytaVex.Accounting;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Modules.Accounting.Data;

/// <summary>Configuration EF Core du module Comptabilité — index, relations (model snapshot).</summary>
public sealed class AccountingModelContributor : IDbModelContributor
{
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Account>(b =>
        {
            b.Property(a => a.Code).IsRequired().HasMaxLength(32);
            // A code is unique within a company; accounts without a company are not checked.
            b.HasIndex(a => new { a.CompanyId, a.Code }).IsUnique().HasFilter("[CompanyId] IS NOT NULL");
        });

        modelBuilder.Entity<Invoice>(b =>
        {
            b.HasIndex(i => i.ClientId);
            b.HasIndex(i => i.Date);
            // Numbers are unique per company once assigned; drafts without a number may repeat.
            b.HasIndex(i => new { i.CompanyId, i.Number }).IsUnique().HasFilter("[Number] IS NOT NULL");
            b.HasOne(i => i.Client).WithMany().HasForeignKey(i => i.ClientId).OnDelete(DeleteBehavior.NoAction);
            // Lines go with their invoice.
            b.HasMany(i => i.Lines).WithOne(l => l.Invoice).HasForeignKey(l => l.InvoiceId)
                .IsRequired().OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<JournalEntry>(b =>
        {
            b.Property(e => e.Reference).HasMaxLength(64);
            b.Property(e => e.Description).HasMaxLength(512);
            b.HasIndex(e => e.CompanyId);
            b.HasMany(e => e.Lines).WithOne(l => l.JournalEntry).HasForeignKey(l => l.JournalEntryId)
                .IsRequired().OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<JournalLine>(b =>
        {
            // An account that posted lines refer to cannot be deleted.
            b.HasOne<Account>().WithMany().HasForeignKey(l => l.AccountId)
                .IsRequired().OnDelete(DeleteBehavior.NoAction);
        });
    }
}
