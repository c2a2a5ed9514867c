/*
 * Declares the Entity Framework Core mapping for the purchasing entities (price requests and
 * offers, framework contracts, purchase orders and lines, goods receipts, work situations,
 * supplier payment dues and their payments) in one ConfigureModel pass over the caller's
 * ModelBuilder. Most indexes start with CompanyId, so per-company queries can use an index prefix.
 * Money gets explicit decimal precision, and child rows are tied to their parent with cascade
 * delete.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CytaVex.Infrastructure;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.Data;

/// <summary>Modèle EF du module Purchases.</summary>
public sealed class PurchasesModelContributor : IDbModelContributor
{
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<PurchaseOrder>(b =>
        {
            // Le porteur est polymorphe : pas de FK EF, simple index.
            b.HasIndex(o => new { o.CompanyId, o.CarrierType, o.CarrierId });
            // Ignoring Carrier removes it from the mapped model, so queries must filter on
            // CarrierType and CarrierId, which the index above covers.
            b.Ignore(o => o.Carrier);
            // Deleting a purchase order cascades to its lines.
            b.HasMany(o => o.Lines).WithOne(l => l.PurchaseOrder).HasForeignKey(l => l.PurchaseOrderId).OnDelete(DeleteBehavior.Cascade);
            b.HasIndex(o => new { o.CompanyId, o.ProjectId });
            b.HasIndex(o => new { o.CompanyId, o.SupplierId });
            b.HasIndex(o => new { o.CompanyId, o.ConstructionTaskId });
            // The uniqueness check skips rows with a null Number, so a company can hold many
            // unnumbered orders but never two orders with the same number. The filter is raw SQL
            // in bracket syntax and is passed to the provider unchanged.
            b.HasIndex(o => new { o.CompanyId, o.Number }).IsUnique().HasFilter("[Number] IS NOT NULL");
            // Precision (5, 2) caps the value at 999.99; for example, 10.5 is stored as 10.50.
            b.Property(o => o.RetentionPercent).HasPrecision(5, 2);
            b.Property(o => o.SettlementTolerance).HasPrecision(18, 2);
            b.Property(o => o.InvoicedTotal).HasPrecision(18, 2);
            b.HasIndex(o => new { o.CompanyId, o.FrameworkContractId });
        });

        modelBuilder.Entity<PriceRequest>(b =>
        {
            b.HasIndex(r => new { r.CompanyId, r.Status });
            // There is no filter here, so every price request's number must be unique within its
            // company.
            b.HasIndex(r => new { r.CompanyId, r.Number }).IsUnique();
            b.HasMany(r => r.Lines).WithOne(l => l.PriceRequest).HasForeignKey(l => l.PriceRequestId).OnDelete(DeleteBehavior.Cascade);
            b.HasMany(r => r.Offers).WithOne(o => o.PriceRequest).HasForeignKey(o => o.PriceRequestId).OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<PriceRequestLine>(b =>
        {
            // Quantities keep three decimals, for example 2.5 is stored as 2.500, while purchase
            // order lines keep four.
            b.Property(l => l.Quantity).HasPrecision(18, 3);
        });

        modelBuilder.Entity<PriceRequestOffer>(b =>
        {
            b.HasMany(o => o.Lines).WithOne(l => l.Offer).HasForeignKey(l => l.OfferId).OnDelete(DeleteBehavior.Cascade);
            // This index covers SupplierId alone, without the company prefix.
            b.HasIndex(o => o.SupplierId);
        });

        modelBuilder.Entity<PriceRequestOfferLine>(b =>
        {
            b.Property(l => l.UnitPrice).HasPrecision(18, 2);
        });

        modelBuilder.Entity<FrameworkContract>(b =>
        {
            b.HasIndex(c => new { c.CompanyId, c.SupplierId, c.Status });
            b.HasIndex(c => new { c.CompanyId, c.Number }).IsUnique();
            b.Property(c => c.Ceiling).HasPrecision(18, 2);
        });

        modelBuilder.Entity<SupplierEvaluation>(b =>
        {
            b.HasIndex(e => new { e.CompanyId, e.SupplierId });
            b.HasIndex(e => e.PurchaseOrderId);
        });

        modelBuilder.Entity<PurchaseOrderLine>(b =>
        {
            b.Property(l => l.Quantity).HasPrecision(18, 4);
            b.Property(l => l.UnitPrice).HasPrecision(18, 2);
        });

        modelBuilder.Entity<GoodsReceipt>(b =>
        {
            // WithOne() has no argument because a receipt line has no navigation back to its
            // receipt, only the GoodsReceiptId key.
            b.HasMany(r => r.Lines).WithOne().HasForeignKey(l => l.GoodsReceiptId).OnDelete(DeleteBehavior.Cascade);
            // This index is not unique and is scoped to the order rather than the company.
            b.HasIndex(r => new { r.PurchaseOrderId, r.Number });
        });

        modelBuilder.Entity<GoodsReceiptLine>(b =>
        {
            b.Property(l => l.QuantityReceived).HasPrecision(18, 4);
            b.HasIndex(l => l.PurchaseOrderLineId);
        });

        modelBuilder.Entity<WorkSituation>(b =>
        {
            // The order has no collection of situations, and deleting an order removes its
            // situations as well as its lines.
            b.HasOne(s => s.PurchaseOrder).WithMany().HasForeignKey(s => s.PurchaseOrderId).OnDelete(DeleteBehavior.Cascade);
            b.HasIndex(s => new { s.CompanyId, s.PurchaseOrderId });
            // Precision (8, 3) allows values up to 99999.999.
            b.Property(s => s.CumulativePercent).HasPrecision(8, 3);
            b.Property(s => s.CumulativeAmount).HasPrecision(18, 2);
            b.Property(s => s.Amount).HasPrecision(18, 2);
            b.Property(s => s.VatAmount).HasPrecision(18, 2);
            b.Property(s => s.Retention).HasPrecision(18, 2);
            b.Property(s => s.NetPayable).HasPrecision(18, 2);
            b.Property(s => s.InvoicedByBillsAmount).HasPrecision(18, 2);
        });

        modelBuilder.Entity<SupplierPaymentDue>(b =>
        {
            b.HasIndex(d => new { d.CompanyId, d.SupplierId, d.IsSettled });
            b.HasIndex(d => new { d.CompanyId, d.PurchaseOrderId });
            b.Property(d => d.Amount).HasPrecision(18, 2);
            b.Property(d => d.PaidAmount).HasPrecision(18, 2);
            b.Property(d => d.PendingVat).HasPrecision(18, 2);
            b.Property(d => d.VatTransferred).HasPrecision(18, 2);
            // Porteur polymorphe : index + prédicat, pas de navigation Carrier.
            b.Ignore(d => d.Carrier);
            // This index serves the carrier predicate used in place of the ignored navigation.
            b.HasIndex(d => new { d.CompanyId, d.CarrierType, d.CarrierId });
        });

        modelBuilder.Entity<InvoiceSituationLink>(b =>
        {
            // Both sides of the invoice-to-situation link are indexed, so lookups work in either
            // direction.
            b.HasIndex(l => new { l.CompanyId, l.InvoiceId });
            b.HasIndex(l => new { l.CompanyId, l.WorkSituationId });
            b.Property(l => l.Amount).HasPrecision(18, 2);
        });

        modelBuilder.Entity<SupplierDuePayment>(b =>
        {
            // Deleting a payment due cascades to the payments recorded against it.
            b.HasOne(p => p.SupplierPaymentDue).WithMany().HasForeignKey(p => p.SupplierPaymentDueId).OnDelete(DeleteBehavior.Cascade);
            b.HasIndex(p => new { p.CompanyId, p.SupplierPaymentDueId });
            b.Property(p => p.Amount).HasPrecision(18, 2);
            b.Property(p => p.VatTransferred).HasPrecision(18, 2);
        });
    }
}
