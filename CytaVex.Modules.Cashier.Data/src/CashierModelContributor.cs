using CytaVex.Cashiers;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace CytaVex.Modules.Cashier.Data;

/// <summary>
/// Apprend à l'CytaVex DB les entités du module Caisse : <see cref="CashierName"/>,
/// <see cref="CashCount"/>, <see cref="CytaVex.Cashiers.Cashier"/> (arrêté caissier).
/// <br/>
/// Les FK vers <see cref="CytaVex.Company.Company"/> sont déclarées en base
/// avec <c>DeleteBehavior.NoAction</c> pour empêcher la suppression d'un
/// cabinet contenant des arrêtés.
/// </summary>
public sealed class CashierModelContributor : IDbModelContributor
{
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<CashierName>();

        // With NoAction, deleting a firm that still has cash counts fails at the database instead
        // of cascading to them.
        modelBuilder.Entity<CashCount>()
            .HasOne(c => c.Company)
            .WithMany()
            .HasForeignKey(c => c.CompanyId)
            .OnDelete(DeleteBehavior.NoAction);

        // This second configuration of the same entity is merged with the one above.
        modelBuilder.Entity<CytaVex.Cashiers.Cashier>()
            .HasOne(c => c.Company)
            .WithMany()
            .HasForeignKey(c => c.CompanyId)
            .OnDelete(DeleteBehavior.NoAction);

        // La propriété `Carrier` n'est pas persistée par EF.
        //
        // Index non-uniques : (CompanyId, CarrierType, CarrierId) et
        // (CompanyId, BankAccountId) pour les lookups « mouvements sur un compte banque ».
        modelBuilder.Entity<CytaVex.Cashiers.Cashier>(b =>
        {
            // Carrier is left unmapped; only CarrierType and CarrierId are stored, and the first
            // index below covers them.
            b.Ignore(c => c.Carrier);
            b.HasIndex(c => new { c.CompanyId, c.CarrierType, c.CarrierId });
            b.HasIndex(c => new { c.CompanyId, c.BankAccountId });
        });

        modelBuilder.Entity<CytaVex.Treasury.BankAccount>(b =>
        {
            // Unicité du libellé métier par cabinet.
            b.HasIndex(a => new { a.CompanyId, a.Label }).IsUnique();
        });

        modelBuilder.Entity<CytaVex.Treasury.InternalTransfer>(b =>
        {
            b.HasIndex(t => new { t.CompanyId, t.Date });
        });
    }
}
