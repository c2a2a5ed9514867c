/*
 * Maps the financing entities to the database with Entity Framework Core. Banks own document
 * templates and credit files own documents, and deleting the parent deletes those children.
 * Monetary columns use precision 18, scale 2, and every index begins with CompanyId, so lookups
 * made within one company can use an index.
 */
using CytaVex.Financing;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Modules.Financing.Data;

public sealed class FinancingModelContributor : IDbModelContributor
{
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Bank>(b =>
        {
            // Un seul enregistrement par société et par nom de banque
            b.HasIndex(bank => new { bank.CompanyId, bank.Name }).IsUnique();
            // WithOne() is given no argument, so a template has only its BankId key and no
            // navigation property back to Bank.
            b.HasMany(bank => bank.DocumentTemplates)
                .WithOne()
                .HasForeignKey(template => template.BankId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<CreditFile>(b =>
        {
            // Montants financiers stockés avec 2 décimales
            b.Property(file => file.RequestedAmount).HasPrecision(18, 2);
            b.Property(file => file.PersonalContribution).HasPrecision(18, 2);
            b.Property(file => file.ApprovedAmount).HasPrecision(18, 2);
            b.HasIndex(file => new { file.CompanyId, file.ClientId });
            b.HasIndex(file => new { file.CompanyId, file.ApartmentId });
            // The column order matters here: Status can narrow the lookup only once both CompanyId
            // and BankId are fixed.
            b.HasIndex(file => new { file.CompanyId, file.BankId, file.Status });
            b.HasMany(file => file.Documents)
                .WithOne()
                .HasForeignKey(document => document.CreditFileId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<CreditTranche>(b =>
        {
            // 18 digits with 2 after the point leaves 16 before it, so the largest value is
            // 9,999,999,999,999,999.99.
            b.Property(tranche => tranche.Amount).HasPrecision(18, 2);
            b.Property(tranche => tranche.ReceivedAmount).HasPrecision(18, 2);
            b.Property(tranche => tranche.ExcessAmount).HasPrecision(18, 2);
            // This index is not unique, so two tranches of one credit file may share the same
            // Order value.
            b.HasIndex(tranche => new { tranche.CompanyId, tranche.CreditFileId, tranche.Order });
        });

        modelBuilder.Entity<CreditDisbursementLine>(b =>
        {
            b.Property(line => line.Amount).HasPrecision(18, 2);
            // Supports loading every disbursement line of one tranche within a company.
            b.HasIndex(line => new { line.CompanyId, line.TrancheId });
        });
    }
}
