using System.Collections.Generic;
using CytaVex.Modularity;
using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals;

/// <summary>
/// Module des locations : baux, tour des loyers du mois et impayés. Ses pages n'existent pour le
/// programme qu'à travers cette classe (menu, alertes de l'accueil qui ouvrent une page par le nom
/// de son modèle de vue, services enregistrés par convention).
/// </summary>
public class RentalsModule : FeatureModuleBase
{
    public override IEnumerable<MenuContribution> GetMenuContributions() =>
    [
        new MenuContribution { PageViewModelType = typeof(RentsViewModel), Text = "Rents", IconResourceKey = "ReceiptIcon", RequiredPermission = "Permissions.Rentals.Rents.View", Order = 41, Category = "Rentals" },
        new MenuContribution { PageViewModelType = typeof(RentArrearsViewModel), Text = "RentArrears", IconResourceKey = "CashierIcon", RequiredPermission = "Permissions.Rentals.RentArrears.View", Order = 42, Category = "Rentals" },
    ];
}
