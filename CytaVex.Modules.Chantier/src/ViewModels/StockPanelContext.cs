using System.Collections.Generic;
using CytaVex.Clients.Dtos;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>Données d'entrée du panneau des articles en stockage.</summary>
public sealed record StockPanelContext(SiteOption Site, List<SiteOption> Sites);
