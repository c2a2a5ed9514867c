/*
 * Sets up the Entity Framework Core mapping for the construction-site entities on the shared
 * ModelBuilder. For each entity it keeps computed members out of the database, fixes decimal
 * precision, and says what happens to child rows when a parent is deleted. Most indexes are
 * composite and start with CompanyId, so queries that filter by company first can use them. A few
 * unique indexes make the database reject duplicate rows.
 */
using CytaVex.Chantier;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Modules.Chantier.Data;

/// <summary>Configuration EF Core du module Chantier — relations, index.</summary>
public sealed class ChantierModelContributor : IDbModelContributor
{
    /// <summary>
    /// Each Entity&lt;T&gt; call both registers the type with the builder and applies its settings.
    /// Nothing is returned; the builder passed in is changed in place.
    /// </summary>
    public void ConfigureModel(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ConstructionPhase>(b =>
        {
            // The persisted carrier is only the CarrierType/CarrierId pair; the Carrier member is
            // left out of the mapping entirely.
            b.Ignore(p => p.Carrier);
            // Because the columns are in this order, the index serves filters on the company
            // alone, on company plus type, or on all three. It does not serve a filter on
            // CarrierId alone.
            b.HasIndex(p => new { p.CompanyId, p.CarrierType, p.CarrierId });
            b.HasIndex(p => new { p.CompanyId, p.ProjectId });
            b.HasIndex(p => new { p.CompanyId, p.ListingId });
            b.HasIndex(p => new { p.CompanyId, p.SiteId });
        });
        modelBuilder.Entity<ConstructionTaskDependency>(b =>
        {
            // Lookups principaux : tâches bloquées par une tâche, et prédécesseurs
            // d'une tâche donnée.
            b.HasIndex(d => new { d.CompanyId, d.TaskId });
            // This mirrors the TaskId index so the dependency graph can be walked in both
            // directions within one company.
            b.HasIndex(d => new { d.CompanyId, d.BlockedByTaskId });
        });
        modelBuilder.Entity<SiteJournal>(b =>
        {
            b.Ignore(j => j.Carrier);
            // Date comes last, so a date range for one carrier can use this index.
            b.HasIndex(j => new { j.CompanyId, j.CarrierType, j.CarrierId, j.Date });
            // HeadCount décimal (e.g. 2.5 demi-journée).
            b.Property(j => j.HeadCount).HasPrecision(9, 2);
            // Deleting a journal also deletes its lines through JournalId. Lines have no
            // navigation back to the journal.
            b.HasMany(j => j.Lines).WithOne().HasForeignKey(line => line.JournalId)
                .OnDelete(DeleteBehavior.Cascade);
        });
        modelBuilder.Entity<SiteJournalLine>(b =>
        {
            // Lines of one journal are grouped by Kind and kept in Rank order.
            b.HasIndex(line => new { line.JournalId, line.Kind, line.Rank });
        });
        modelBuilder.Entity<PhaseProgressPhoto>(b =>
        {
            b.HasIndex(photo => new { photo.CompanyId, photo.PhaseId, photo.TakenOn });
            // This index is not scoped by company, so a photo can be found directly from its
            // stored file.
            b.HasIndex(photo => photo.FileId);
        });

        modelBuilder.Entity<ConstructionSite>(b =>
        {
            // IsLinked is not stored; LinkedAt is the persisted column and is indexed below.
            b.Ignore(s => s.IsLinked);
            b.Property(s => s.Name).IsRequired().HasMaxLength(200);
            // This index is not unique, so two sites of the same company may share a name.
            b.HasIndex(s => new { s.CompanyId, s.Name });
            b.HasIndex(s => new { s.CompanyId, s.LinkedAt });
        });

        // SitePV (procès-verbal de chantier).
        modelBuilder.Entity<SitePv>(b =>
        {
            b.Ignore(pv => pv.Carrier);
            b.HasIndex(pv => new { pv.CompanyId, pv.CarrierType, pv.CarrierId });
            b.HasMany(pv => pv.Points).WithOne().HasForeignKey(point => point.PvId)
                .OnDelete(DeleteBehavior.Cascade);
        });
        modelBuilder.Entity<SitePvPoint>(b =>
        {
            b.HasIndex(point => new { point.PvId, point.Rank });
        });

        // Stocks
        modelBuilder.Entity<StockArticle>(b =>
        {
            // This index is unique, so a second article with the same name in the same company is
            // rejected by the database.
            b.HasIndex(article => new { article.CompanyId, article.Name }).IsUnique();
        });
        modelBuilder.Entity<StockMovement>(b =>
        {
            // Quantity keeps three decimals, for example 1.125, while UnitCost keeps two.
            b.Property(movement => movement.Quantity).HasPrecision(18, 3);
            b.Property(movement => movement.UnitCost).HasPrecision(18, 2);
            b.HasIndex(movement => new { movement.CompanyId, movement.CarrierType, movement.CarrierId, movement.ArticleId });
        });

        // Pointage (TimeEntry)
        modelBuilder.Entity<TimeEntry>(b =>
        {
            // Precision 3,1 allows one decimal and at most two integer digits, for example 0.5.
            b.Property(entry => entry.Fraction).HasPrecision(3, 1);
            b.Property(entry => entry.DailyCostAtDate).HasPrecision(18, 2);
            b.HasIndex(entry => new { entry.CompanyId, entry.EmployeeId, entry.Date });
            b.HasIndex(entry => new { entry.CompanyId, entry.CarrierType, entry.CarrierId, entry.Date });
        });
        modelBuilder.Entity<TimeSheetLock>(b =>
        {
            // A company can have at most one lock row for each WeekStart.
            b.HasIndex(lockRow => new { lockRow.CompanyId, lockRow.WeekStart }).IsUnique();
        });

        // Receptions
        modelBuilder.Entity<Reception>(b =>
        {
            b.Ignore(r => r.Carrier);
            // IsSigned is not a column; it is not persisted.
            b.Ignore(r => r.IsSigned);
            b.HasIndex(r => new { r.CompanyId, r.CarrierType, r.CarrierId });
            b.HasIndex(r => new { r.CompanyId, r.Kind, r.Status });
        });
        // Each company can have only one policy row, enforced by this unique index.
        modelBuilder.Entity<ReceptionPolicy>(b =>
        {
            // Singleton — 1 ligne par société.
            b.HasIndex(p => p.CompanyId).IsUnique();
        });
        modelBuilder.Entity<ConstructionMilestoneOrder>(b =>
        {
            // This lists the orders attached to one milestone within a company.
            b.HasIndex(l => new { l.CompanyId, l.MilestoneId });
            // Une PO n'est liée qu'une seule fois à un même milestone.
            b.HasIndex(l => new { l.MilestoneId, l.PurchaseOrderId }).IsUnique();
        });
        modelBuilder.Entity<ConstructionTemplate>(b =>
        {
            // Delete cascade des phases du gabarit — pas de phases orphelines.
            b.HasMany(t => t.Phases).WithOne(p => p.Template)
                .HasForeignKey(p => p.TemplateId)
                .OnDelete(DeleteBehavior.Cascade);
            // Template names are indexed but not unique.
            b.HasIndex(t => new { t.CompanyId, t.Name });
        });

        modelBuilder.Entity<ConstructionMilestone>(b =>
        {
            // IsReached and Carrier are not stored.
            b.Ignore(m => m.IsReached);
            b.Ignore(m => m.Carrier);
            // Indexes — calendrier chantier filtre typiquement par porteur + plage.
            b.HasIndex(m => new { m.CompanyId, m.CarrierType, m.CarrierId, m.PlannedDate });
            b.HasIndex(m => new { m.CompanyId, m.ProjectId, m.PlannedDate });
            b.HasIndex(m => new { m.CompanyId, m.ListingId, m.PlannedDate });
            b.HasIndex(m => new { m.CompanyId, m.SiteId, m.PlannedDate });
            b.HasIndex(m => new { m.CompanyId, m.PhaseId });
        });

        modelBuilder.Entity<ConstructionTask>(b =>
        {
            // Restrict pour PhaseId : une phase encore référencée par des tâches
            // ne peut pas être supprimée.
            b.HasOne(t => t.Phase).WithMany()
                .HasForeignKey(t => t.PhaseId)
                .OnDelete(DeleteBehavior.Restrict);

            // Lookup compteur avancement : toutes les tâches d'un porteur donné.
            b.Ignore(t => t.Carrier);
            b.HasIndex(t => new { t.CompanyId, t.CarrierType, t.CarrierId });
            // HasSingleExecutor is not mapped.
            b.Ignore(t => t.HasSingleExecutor);
            // Lookup « tâches sous-traitées à un fournisseur donné » pour le
            // tableau sous-traitants chantier.
            b.HasIndex(t => new { t.CompanyId, t.SupplierId });
            // Status comes last in this index and the next two, so each scope (project, listing or
            // site) can be narrowed by status.
            b.HasIndex(t => new { t.CompanyId, t.ProjectId, t.Status });
            b.HasIndex(t => new { t.CompanyId, t.ListingId, t.Status });
            b.HasIndex(t => new { t.CompanyId, t.SiteId, t.Status });
            // Vue « Mes tâches » — par assigné, filtrée par statut.
            b.HasIndex(t => new { t.CompanyId, t.AssigneeUserId, t.Status });
        });
    }
}
