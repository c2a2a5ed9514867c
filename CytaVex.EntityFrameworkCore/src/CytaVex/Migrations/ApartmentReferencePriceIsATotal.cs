using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260922133139_ApartmentReferencePriceIsATotal")]
    public partial class ApartmentReferencePriceIsATotal : Migration
    {
        /// <summary>
        /// The two updates touch disjoint status sets, so their order does not matter. Size &gt; 1
        /// keeps a converted total from ever equalling the per-square-metre price again, so a rerun
        /// leaves both cases alone. In the second update, SQL Server evaluates every right-hand
        /// side against the row's pre-update values, so the CASE still multiplies the old
        /// per-square-metre price. For example, 2000 × 50 = 100000, and with Amount 95000 the
        /// percentage is (100000 − 95000) / 100000 × 100 = 5.00.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // CAS 1 - Appartement hors statuts 2 et 3 dont le prix de reference
            // reprend le prix au m² du projet : le prix de reference et le
            // pourcentage de negociation sont effaces.
            migrationBuilder.Sql(@"
UPDATE a
SET    a.ReferencePrice = NULL,
       a.NegociationPercentage = NULL
FROM   projects.Apartments a
JOIN   projects.Floors   f ON f.Id = a.FloorId
JOIN   projects.Blocs    b ON b.Id = f.BlocId
JOIN   projects.Projects p ON p.Id = b.ProjectId
WHERE  a.Size > 1
  AND  p.ReferencePriceByM2 > 0
  AND  a.ReferencePrice = p.ReferencePriceByM2
  AND  a.Status NOT IN (2, 3);");

            // CAS 2 - Appartement aux statuts 2 ou 3. Le prix de reference au m²
            // est transforme en prix total (prix au m² x surface).
            // Le pourcentage de negociation est recalcule a partir de ce total
            // et de Amount si l'appartement a un prix de vente.
            migrationBuilder.Sql(@"
UPDATE a
SET    a.ReferencePrice = a.ReferencePrice * CAST(a.Size AS decimal(18,2)),
       a.NegociationPercentage = CASE
           WHEN a.Amount > 0 THEN CAST(ROUND(
               (a.ReferencePrice * CAST(a.Size AS decimal(18,2)) - a.Amount)
               / (a.ReferencePrice * CAST(a.Size AS decimal(18,2))) * 100, 2) AS float)
           ELSE a.NegociationPercentage
       END
FROM   projects.Apartments a
JOIN   projects.Floors   f ON f.Id = a.FloorId
JOIN   projects.Blocs    b ON b.Id = f.BlocId
JOIN   projects.Projects p ON p.Id = b.ProjectId
WHERE  a.Size > 1
  AND  p.ReferencePriceByM2 > 0
  AND  a.ReferencePrice = p.ReferencePriceByM2
  AND  a.Status IN (2, 3);");
        }

        /// <summary>
        /// Left empty because cleared prices and percentages cannot be recovered from the remaining
        /// data.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Migration de données à sens unique : pas de rollback automatique
        }
    }
}
