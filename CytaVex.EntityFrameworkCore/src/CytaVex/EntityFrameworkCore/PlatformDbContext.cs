using CytaVex.Ai;
using CytaVex.Modules.Accounting.Data.Entities;
using CytaVex.Modules.Agenda.Data.Entities;
using CytaVex.Modules.Ai.Data.Entities;
using CytaVex.Modules.Cashier.Data.Entities;
using CytaVex.Modules.Chantier.Data.Entities;
using CytaVex.Modules.Clients.Data.Entities;
using CytaVex.Modules.Crm.Data.Entities;
using CytaVex.Modules.Financing.Data.Entities;
using CytaVex.Modules.Hr.Data.Entities;
using CytaVex.Modules.Legal.Data.Entities;
using CytaVex.Modules.Listings.Data.Entities;
using CytaVex.Modules.Projects.Data.Entities;
using CytaVex.Modules.Promotions.Data.Entities;
using CytaVex.Modules.Purchases.Data.Entities;
using CytaVex.Modules.Rentals.Data.Entities;
using CytaVex.Modules.Sales.Data.Entities;
using CytaVex.Modules.Sav.Data.Entities;
using CytaVex.Modules.Suppliers.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// Le DbContext de l'application CytaVex.
/// </summary>
public partial class PlatformDbContext(DbContextOptions options) : DbContext(options)
{
    /// <summary>
    /// Configuration partielle du modèle.
    /// </summary>
    /// <param name="builder"></param>
    partial void ConfigureExtraPropertiesPartial(ModelBuilder builder);

    /// <summary>
    /// Mappage du schéma des entités vers la base de données.
    /// Réalisé à l'aide du "convention over configuation".
    /// </summary>
    /// <param name="builder"></param>
    protected override void OnModelCreating(ModelBuilder builder)
    {
        // The base call runs first so that EF Core's own model setup is in place before the lines
        // below remove types from the model or add to it.
        base.OnModelCreating(builder);

        // GeneratedSegment and SegmentIntent are kept out of the model, so EF Core creates no
        // table for them and does not map them as owned types, even when an entity refers to them.
        builder.Ignore<GeneratedSegment>();
        builder.Ignore<SegmentIntent>();

        // Called last, so extra configuration can override anything set above. If no other part of
        // the partial class supplies a body, this call does nothing.
        ConfigureExtraPropertiesPartial(builder);
    }
}
