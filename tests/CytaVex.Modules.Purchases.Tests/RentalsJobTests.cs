/*
 * Headless tests of lease work in the rentals module, run through its view models and application
 * services. A helper creates an owner, a monthly-rent listing held in trust for that owner, a
 * tenant and an activated 36-month lease at 60 000 per month. The lease starts on the first of the
 * month a given number of months back. Tests use that lease to exercise inspections, indexation,
 * rent settlement with owner payouts, the settle caption and arrears reminders.
 */
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Modules.Rentals.ViewModels;
using CytaVex.Rentals;
using ReactiveUI;

namespace CytaVex.Modules.Purchases.Tests;

/// <summary>Lease jobs of the rentals, through their view models and services.</summary>
public class RentalsJobTests
{
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// Creates a client with the given first name, a last name ending in a random six-character
    /// tag, and a phone of "0661" plus the tag's first four characters.
    /// </summary>
    private static async Task<Guid> ClientAsync(string first)
    {
        var tag = Guid.NewGuid().ToString("N")[..6];
        var client = await Service<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = first, LastName = "Haddad " + tag, Phone = "0661" + tag[..4], Email = "", Address = "", BirthPlace = ""
        });
        return client.Id;
    }

    /// <summary>An active lease of a listing held in trust for an owner, begun <paramref name="monthsAgo"/> months ago.</summary>
    private static async Task<(LeaseDto Lease, Guid Owner)> LeaseAsync(int monthsAgo, decimal? indexation = null)
    {
        // The owner is created first so the listing can be tied to it through ClientId in Trust
        // management mode.
        var owner = await ClientAsync("Nadia");
        var listing = await Service<IListingAppService>().CreateAsync(new ListingDto
        {
            Name = "F3 Hydra " + Guid.NewGuid().ToString("N")[..6], Kind = ListingKindType.Rent, RentByMonthPrice = 60_000m,
            ManagementMode = ListingManagementMode.Trust, ClientId = owner,
        });
        var leases = Service<ILeaseAppService>();
        // Takes the first day of the current month and steps back monthsAgo months; for example,
        // 13 puts the start more than a year back, past the lease's first anniversary.
        var start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-monthsAgo);
        var lease = await leases.SaveAsync(new SaveLeaseDto
        {
            TenantId = await ClientAsync("Samir"), PropertyKind = "listing", ListingId = listing.Id, PropertyId = listing.Id,
            PropertyLabel = listing.Name, StartDate = start, DurationMonths = 36, MonthlyRent = 60_000m, DueDayOfMonth = 5,
            AnnualIndexationPercent = indexation,
        });
        // Returns the DTO from ActivateAsync, the activated lease, together with the owner id.
        return (await leases.ActivateAsync(lease.Id), owner);
    }

    // An entry inspection saves room by room and reopens as saved; a room without name is refused
    [AvaloniaFact]
    public async Task An_entry_inspection_saves_its_rooms_and_refuses_a_nameless_room()
    {
        await Session.MasterAsync();
        // The lease starts this month, so the entry inspection opens on a new lease.
        var (lease, _) = await LeaseAsync(0);
        var context = new LeaseInspectionContext(lease.Id, lease.Number, InspectionKind.Entry);
        var panel = ApplicationServiceProvider.CreateInstance<LeaseInspectionPanelViewModel>(context);
        await Session.LoadedAsync(panel);
        // Printing is unavailable until the inspection has been saved.
        Assert.False(panel.CanPrint);

        // Blanking the first room's name must block the save with the localized room-needs-name
        // message.
        panel.Rooms[0].Name = "";
        await panel.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["InspectionRoomNeedsName"], panel.Message);

        panel.Rooms[0].Name = "Séjour";
        panel.Rooms[0].Condition = panel.ConditionOptions[^1];
        await panel.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["InspectionSaved"], panel.Message);
        Assert.True(panel.CanPrint);

        // A second panel built on the same context reloads from storage; it must hold the single
        // saved room with its name and condition value.
        var again = ApplicationServiceProvider.CreateInstance<LeaseInspectionPanelViewModel>(context);
        await Session.LoadedAsync(again);
        var room = Assert.Single(again.Rooms);
        Assert.Equal(("Séjour", panel.ConditionOptions[^1].Value), (room.Name, room.Condition.Value));
    }

    // A lease past its anniversary gets an indexation proposal; applying it raises the rents
    [AvaloniaFact]
    public async Task A_due_indexation_is_proposed_and_applied()
    {
        await Session.MasterAsync();
        // A start 13 months back with 5 % indexation makes the lease due for one indexation.
        var (lease, _) = await LeaseAsync(13, indexation: 5m);
        var panel = ApplicationServiceProvider.CreateInstance<LeaseIndexationViewModel>(
            new LeaseIndexationContext(lease.Id, lease.Number, lease.TenantName, 5m));
        await Session.LoadedAsync(panel);
        // Exactly one amendment must be proposed, and it is the one applied next.
        var proposal = Assert.Single(panel.Amendments);

        await panel.ApplyCommand.Execute(proposal);
        Assert.True(panel.RentsChanged);
        var rents = await Service<ILeaseAppService>().GetRentsAsync(lease.Id);
        // The last rent rises to 60 000 × 1.05 = 63 000, while the first rent keeps its original
        // 60 000.
        Assert.Equal(63_000m, rents[^1].Amount);
        Assert.Equal(60_000m, rents[0].Amount);
    }

    // The month's rent is settled from the rents page; on a listing held in trust the
    // owner's account is credited, and the payout can't exceed what is due
    [AvaloniaFact]
    public async Task A_settled_rent_credits_the_owner_who_is_then_paid_out()
    {
        await Session.MasterAsync();
        var (lease, owner) = await LeaseAsync(0);
        var rents = ApplicationServiceProvider.CreateInstance<RentsViewModel>();
        await Session.LoadedAsync(rents);
        var row = Assert.Single(rents.Rents, r => r.Dto.LeaseId == lease.Id);
        // Opening the settle modal on the row, then confirming the full 60 000, must mark that
        // rent Paid.
        await rents.BeginSettleCommand.Execute(row);
        rents.SettleAmount = 60_000m;
        await rents.ConfirmSettleCommand.Execute();
        Assert.False(rents.HasError, rents.ErrorMessage);
        Assert.Equal(RentStatus.Paid, Assert.Single(rents.Rents, r => r.Dto.LeaseId == lease.Id).Dto.Status);
        // Issuing the month's receipts must report a batch message without error.
        await rents.MonthReceiptsCommand.Execute();
        Assert.False(rents.HasError, rents.ErrorMessage);
        Assert.True(rents.HasBatchMessage);

        var payouts = ApplicationServiceProvider.CreateInstance<OwnerPayoutsViewModel>();
        await Session.LoadedAsync(payouts);
        // Because the listing is held in trust, the settled 60 000 appears as collected on the
        // owner's balance.
        var balance = Assert.Single(payouts.Owners, o => o.Dto.OwnerId == owner);
        Assert.Equal(60_000m, balance.Dto.Collected);
        Assert.True(balance.CanPayout);

        var payout = ApplicationServiceProvider.CreateInstance<PayoutOwnerViewModel>(balance.Dto);
        // An amount one above what is due disables saving; exactly the due amount saves and brings
        // the owner's due to zero.
        payout.Amount = balance.Dto.Due + 1;
        Assert.False(payout.CanSave);
        payout.Amount = balance.Dto.Due;
        await payout.SaveCommand.Execute();
        Assert.False(payout.HasError, payout.Error);
        var after = (await Service<IOwnerAccountService>().GetBalancesAsync()).Single(o => o.OwnerId == owner);
        Assert.Equal(0m, after.Due);
    }

    // The settle modal names the tenant and the balance of the rent it was opened on
    [AvaloniaFact]
    public async Task The_settle_modal_names_the_rent_it_was_opened_on()
    {
        await Session.MasterAsync();
        var (lease, _) = await LeaseAsync(0);
        var rents = ApplicationServiceProvider.CreateInstance<RentsViewModel>();
        await Session.LoadedAsync(rents);
        var row = Assert.Single(rents.Rents, r => r.Dto.LeaseId == lease.Id);
        string caption = null;
        // The subscription captures the caption as it changes when the modal opens.
        rents.WhenAnyValue(x => x.SettleCaption).Subscribe(text => caption = text);

        await rents.BeginSettleCommand.Execute(row);
        // The caption joins the row's tenant name and remaining-balance text with an em dash.
        Assert.Equal($"{row.TenantName} — {row.RemainingText}", caption);
    }

    // Unpaid rents of past months list the tenant in arrears; the reminder round opens one reminder
    [AvaloniaFact]
    public async Task Unpaid_rents_list_in_arrears_and_get_one_reminder()
    {
        await Session.MasterAsync();
        // A start three months back leaves at least three past rents of 60 000 unpaid, hence the
        // total of at least 180 000.
        var (lease, _) = await LeaseAsync(3);
        var arrears = ApplicationServiceProvider.CreateInstance<RentArrearsViewModel>();
        await Session.LoadedAsync(arrears);
        var tenant = Assert.Single(arrears.Tenants, t => t.Dto.TenantId == lease.TenantId);
        Assert.True(tenant.Dto.Total >= 180_000m);

        // The reminder round must succeed and report a result, and the re-read tenant row must
        // then show an open reminder.
        await arrears.GenerateRemindersCommand.Execute();
        Assert.False(arrears.HasError, arrears.ErrorMessage);
        Assert.True(arrears.HasResult);
        Assert.True(Assert.Single(arrears.Tenants, t => t.Dto.TenantId == lease.TenantId).Dto.HasOpenReminder);
    }
}
