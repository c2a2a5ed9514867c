/*
 * Builds the Entity Framework Core mapping for supplier data: how suppliers and their project
 * links relate to projects, categories, clients, cashiers, bank accounts and companies, plus the
 * indexes used to look suppliers up. Supplier–category and supplier–client links go through
 * dictionary-typed join tables whose foreign keys restrict deletes. Bank accounts and
 * supplier–project links are deleted along with their owner, while deleting a category only clears
 * the link's CategoryId.
 */
using System.Collections.Generic;
using CytaVex.Infrastructure;
using CytaVex.Clients;
using CytaVex.Finance;
using CytaVex.Projects;
using CytaVex.Suppliers;
using CytaVex.Cashiers;
using CytaVex.Company;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Modules.Suppliers.Data;

public sealed class SuppliersModelContributor: IDbModelContributor
{
    /// <summary>
    /// Repeated Entity&lt;T&gt;() calls for the same type add to one shared configuration, so the
    /// order of these blocks does not change the resulting model.
    /// </summary>
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        // Qualified so the type resolves to CytaVex.Suppliers.Tag among the imported namespaces;
        // this registers it as an entity with no relationships set here.
        modelBuilder.Entity<CytaVex.Suppliers.Tag>();
        
        // SupplierProject <-> Supplier
        modelBuilder.Entity<SupplierProject>()
            .HasOne(supProj => supProj.Supplier)
            .WithMany(sup => sup.Projects)
            .OnDelete(DeleteBehavior.Cascade);

        // SupplierProject <-> Project
        modelBuilder.Entity<SupplierProject>()
            .HasOne(supProj => supProj.Project)
            .WithMany(proj => proj.Suppliers)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.Cascade);

        // Carrier is left out of the mapping; only the CarrierType and CarrierId columns are
        // stored.
        modelBuilder.Entity<SupplierProject>(b =>
        {
            b.Ignore(sp => sp.Carrier);   

            // CarrierType is the leading column, so queries filtering on type alone can use this
            // index, but queries on CarrierId alone cannot.
            b.HasIndex(sp => new { sp.CarrierType, sp.CarrierId });
        });

        // Supplier <-> Category
        modelBuilder.Entity<Supplier>()
            .HasMany(e => e.Categories)
            .WithMany(c => c.Suppliers)
            .UsingEntity<Dictionary<string, object>>(
                "SupplierCategory",
                j => j
                    .HasOne<Category>()
                    .WithMany()
                    .HasForeignKey("CategoryId")
                    .OnDelete(DeleteBehavior.Restrict),
                j => j
                    .HasOne<Supplier>()
                    .WithMany()
                    .HasForeignKey("SupplierId")
                    .OnDelete(DeleteBehavior.Restrict));

        // Supplier <-> BankAccount
        modelBuilder.Entity<Supplier>(supplier => supplier
            .HasMany(s => s.BankAccounts)
            .WithOne()
            .HasForeignKey(b => b.SupplierId)
            .OnDelete(DeleteBehavior.Cascade));

        // SupplierProject <-> Category
        modelBuilder.Entity<SupplierProject>()
            .HasOne(sp => sp.Category)
            .WithMany(c => c.SupplierProjects)
            .HasForeignKey(sp => sp.CategoryId)
            .OnDelete(DeleteBehavior.SetNull);
        
        // Supplier <-> Clients
        modelBuilder.Entity<Supplier>()
            .HasMany(e => e.Clients)
            .WithMany(c => c.Suppliers)
            .UsingEntity<Dictionary<string, object>>(
                "SupplierClient",
                j => j
                    .HasOne<Client>()
                    .WithMany()
                    .HasForeignKey("ClientId")
                    .OnDelete(DeleteBehavior.Restrict),
                j => j
                    .HasOne<Supplier>()
                    .WithMany()
                    .HasForeignKey("SupplierId")
                    .OnDelete(DeleteBehavior.Restrict));
        
        // SupplierProject <-> Cashier
        modelBuilder.Entity<SupplierProject>()
            .HasOne(sa => sa.Cashier)
            .WithOne()
            .HasForeignKey<SupplierProject>(sa => sa.CashierId)
            .OnDelete(DeleteBehavior.Cascade);
        
        
        // Supplier <-> Company
        modelBuilder.Entity<Supplier>()
            .HasOne(c => c.Company)
            .WithMany()
            .HasForeignKey(c => c.CompanyId)
            .OnDelete(DeleteBehavior.NoAction);

        // With no filter, rows whose NextFollowUpDate is null are indexed too. CompanyId leads,
        // which suits per-company queries ranged or ordered by date.
        modelBuilder.Entity<Supplier>()
            .HasIndex(s => new { s.CompanyId, s.NextFollowUpDate })
            .HasFilter(null);

        // Supports per-company lookups by Status.
        modelBuilder.Entity<Supplier>()
            .HasIndex(s => new { s.CompanyId, s.Status });
    }
}
