/*
 * Builds clients who booked parking spaces and checks how the client record treats them: the
 * refused delete, the paid and remaining figures, and a cancelled booking. BookedParkingsAsync
 * signs in, creates a client and a project with a certificate, books one space per price, and
 * records a paid instalment where the amount is above zero. It then re-reads everything, so
 * callers get the stored state. RecordAsync opens the client overview and waits for all its tabs
 * before returning.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.Module.Clients.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Enums;
using CytaVex.Legal;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;
using static CytaVex.Modules.Clients.Tests.ClientJobTests;
using static CytaVex.Modules.Clients.Tests.ClientRecordJobTests;

namespace CytaVex.Modules.Clients.Tests;

/// <summary>The record of a client who booked units: its refusal to delete, its figures and its cancelled units.</summary>
public class ClientBookedUnitsTests
{
    /// <summary>
    /// A service is fetched anew each time. None is kept across steps.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>A client who booked one parking space per price, each with a paid instalment of the amount beside it.</summary>
    private static async Task<(GetClientDto Client, List<GetParkingDto> Parkings)> BookedParkingsAsync(string lastName, params (decimal Price, decimal Paid)[] spaces)
    {
        await MasterAsync();
        var clients = Service<IClientAppService>();
        // A random six-digit suffix gives each client a different phone number.
        var client = await clients.CreateAsync(new CreateClientDto { FirstName = "Sofia", LastName = lastName, Phone = "0554" + Random.Shared.Next(100000, 999999) });
        var tag = Guid.NewGuid().ToString("N")[..6];
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence " + tag, Blocs = [] });
        // The certificate is valid from a month back to a year ahead, so it covers today.
        await Service<IFgcmpiService>().SaveCertificateAsync(new SaveFgcmpiCertificateDto
        {
            ProjectId = project.Id, Number = "FG-" + tag, ObtainedAt = DateTime.Today.AddMonths(-1), ValidUntil = DateTime.Today.AddYears(1),
        });
        var parkings = Service<IParkingAppService>();
        var booked = new List<GetParkingDto>();
        foreach (var (price, paid) in spaces)
        {
            var parking = await parkings.CreateAsync(new CreateParkingDto { Name = $"P{booked.Count + 1}-{tag}", ProjectId = project.Id, TotalPrice = price });
            // Books the space for the client, with cash as the payment type.
            await parkings.UpdateParkingStatusAsync(parking.Id, client.Id, PaymentType.Cash, Status.Booked);
            booked.Add(parking);
        }
        // Zip pairs each booked space with its price and paid amount, and only pairs with a paid
        // amount above zero get a schedule. For example, (11000, 0) and (5500, 5500) give a single
        // paid schedule of 5500 on the second space.
        foreach (var (parking, (_, paid)) in booked.Zip(spaces).Where(s => s.Second.Paid > 0))
            await parkings.CreateScheduleParkingAsync(new ScheduleParkingDto
            {
                ClientId = client.Id, ParkingId = parking.Id, PaymentDate = DateTime.Today, Amount = paid,
                PaymentStatus = PaymentStatus.Paid, PaymentType = PaymentType.Cash, IsLatestSchedule = true,
            }, project.Id);
        // Each space is read again so the returned DTOs carry the booking and the payment.
        for (var i = 0; i < booked.Count; i++)
            booked[i] = await parkings.GetParkingByIdAsync(booked[i].Id);
        return (await clients.GetClientByIdAsync(client.Id), booked);
    }

    private static async Task<ClientOverviewViewModel> RecordAsync(GetClientDto client)
    {
        // The client is re-read so the record opens on its stored state.
        var overview = await Loaded(ApplicationServiceProvider.CreateInstance<ClientOverviewViewModel>(await Service<IClientAppService>().GetClientByIdAsync(client.Id)));
        await TabsLoaded(overview);
        return overview;
    }

    // A refused delete says why on the record's screen.
    [AvaloniaFact]
    public async Task The_record_shows_why_deleting_a_parking_holder_is_refused()
    {
        var (client, _) = await BookedParkingsAsync("REFUS", (9000m, 0m));
        var overview = await RecordAsync(client);
        var window = new Window { Content = new ClientOverviewPage { DataContext = overview, ViewModel = overview }, Width = 1200, Height = 800 };
        window.Show();
        // Runs the queued UI work so the page is laid out before the dialog is looked for.
        Dispatcher.UIThread.RunJobs();

        // Started but not awaited, so the confirmation dialog it opens can be answered by
        // ConfirmDialogAsync before the deletion completes.
        var deletion = overview.DeleteClientCommand.Execute().ToTask();
        await ConfirmDialogAsync(window);
        await deletion;
        Dispatcher.UIThread.RunJobs();
        var why = LanguageLocalizer.Instance["YouCannotDeleteThisClientBecauseOfParking"];
        Assert.Equal(why, overview.SaveErrorText);
        // The reason must also be drawn and visible on the page, not only set on the view model.
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == why && t.IsEffectivelyVisible);
        window.Close();
    }

    // The overview's remaining amount and progress weigh what was paid against the units it was paid for.
    [AvaloniaFact]
    public async Task The_overview_counts_the_booked_units_price_against_what_was_paid()
    {
        // Two spaces, priced 11000 and 5500. Only the second is paid, in full.
        var (client, _) = await BookedParkingsAsync("RESTE", (11000m, 0m), (5500m, 5500m));
        var stats = (await RecordAsync(client)).OverviewTabVm!.Client!.ClientStats!;

        Assert.Equal(5500m, stats.TotalPayment);
        // 16500 booked minus 5500 paid leaves 11000 remaining.
        Assert.Equal(11000m, stats.RestTotalPayment);
        // 5500 out of 16500 is 33.3 percent, shown as 33.
        Assert.Equal(33m, stats.PrograssBar);
    }

    // A booking cancelled from its unit stays on the record's units tab, as cancelled.
    [AvaloniaFact]
    public async Task A_cancelled_booking_is_listed_as_cancelled_on_the_records_units_tab()
    {
        var (client, parkings) = await BookedParkingsAsync("ANNULE", (9000m, 3000m));
        var parking = parkings.Single();
        // The cancellation popup is opened on the booked space, and its save command receives the
        // popup itself.
        var popup = new CancelClientLinkingPopup(parking);
        popup.Show();
        await ((CancelClientLinkingViewModel)popup.DataContext!).SaveButtonCommand.Execute(popup);

        // After cancelling, the units tab still holds exactly one row, the same space.
        var row = Assert.Single((await RecordAsync(client)).PropertiesTabVm!.Properties);
        Assert.Equal(parking.Id, row.Id);
        Assert.True(row.IsCancelled);
        Assert.Equal(LanguageLocalizer.Instance["PropertyCancelled"], row.StatusLabel);
    }
}
