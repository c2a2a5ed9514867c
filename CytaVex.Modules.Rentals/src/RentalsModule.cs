using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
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
        new MenuContribution { PageViewModelType = typeof(LeasesViewModel), Text = "Leases", IconResourceKey = "DocumentFileIcon", RequiredPermission = "Permissions.Rentals.Leases.View", Order = 40, Category = "Rentals" },
        new MenuContribution { PageViewModelType = typeof(RentsViewModel), Text = "Rents", IconResourceKey = "ReceiptIcon", RequiredPermission = "Permissions.Rentals.Rents.View", Order = 41, Category = "Rentals" },
        new MenuContribution { PageViewModelType = typeof(RentArrearsViewModel), Text = "RentArrears", IconResourceKey = "CashierIcon", RequiredPermission = "Permissions.Rentals.RentArrears.View", Order = 42, Category = "Rentals" },
        new MenuContribution { PageViewModelType = typeof(OwnerPayoutsViewModel), Text = "OwnerPayouts", IconResourceKey = "CashierIcon", RequiredPermission = "Permissions.Rentals.OwnerPayouts.View", Order = 45, Category = "Rentals" },
    ];
}

/// <summary>Opens a lease's record (<see cref="LeaseDetailViewModel"/>) from its entity reference: search, approvals, journal.</summary>
public class LeaseUiProvider : IEntityUiProvider
{
    public const string Lease = "lease";

    public IReadOnlyCollection<string> EntityTypes { get; } = [Lease];

    public string? JournalEntityNameOf(string entityType) => "Lease";

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var detail = (LeaseDetailViewModel)ApplicationServiceProvider.CreateInstance(typeof(LeaseDetailViewModel), new LeaseDetailContext(entity.Id));
        return await SlidingContentService.Instance.OpenSlidingContentAsync<LeaseDetailViewModel>(detail);
    }
}
