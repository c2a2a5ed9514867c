/*
 * Drives the bookings page for one stay the way a user would, with real buttons, a focused text
 * box and typed keys, and checks the outcome in storage. The test first seeds a short-term
 * listing, a client and a two-night stay through per-call services, then shows a `BookingsPage`
 * bound to a `BookingsViewModel`. It opens the settle form and shows that its confirm button
 * follows the amount. It then opens the cancel form, types a reason, clicks confirm and reads the
 * stay back to see it cancelled.
 */
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Modules.Listings.ViewModels;
using CytaVex.Modules.Listings.Views;
using static CytaVex.Apps.Tests.PointerInput;

namespace CytaVex.Modules.Purchases.Tests;

/// <summary>A stay's cancel form, typed and clicked as a user does.</summary>
public class StayCancelClickTests
{
    [AvaloniaFact]
    public async Task A_typed_reason_enables_Confirm_and_its_click_cancels_the_stay_and_the_settle_form_follows_its_amount()
    {
        await Session.MasterAsync();
        // The first six hex characters of a fresh GUID keep the listing and client names unique
        // between runs, and the first four of them finish the phone number.
        var tag = Guid.NewGuid().ToString("N")[..6];
        var listing = await ApplicationServiceProvider.CreatePerCallService<IListingAppService>().CreateAsync(new ListingDto { Name = "Studio " + tag, Kind = ListingKindType.ShortTerm, RentByDayPrice = 8000m });
        var client = await ApplicationServiceProvider.CreatePerCallService<IClientAppService>().CreateAsync(new CreateClientDto { FirstName = "Amel", LastName = "Saadi " + tag, Phone = "0550" + tag[..4] });
        var stay = await ApplicationServiceProvider.CreatePerCallService<IListingBookingAppService>().SaveAsync(new SaveListingBookingDto
        {
            ListingId = listing.Id, ClientId = client.Id, CheckIn = DateTime.Today, CheckOut = DateTime.Today.AddDays(2)
        });

        // The same instance serves as both DataContext and ViewModel, so the bindings and the
        // commands used below act on one state.
        var bookings = ApplicationServiceProvider.CreateInstance<BookingsViewModel>();
        var window = new Window { Content = new BookingsPage { DataContext = bookings, ViewModel = bookings }, Width = 1200, Height = 800 };
        window.Show();
        await Session.LoadedAsync(bookings);
        // The settle form follows its amount the same way.
        await bookings.BeginSettleCommand.Execute(bookings.Bookings.Single(b => b.Id == stay.Id));
        // Running the dispatcher's queued jobs lets the form appear and its bindings update before
        // the button is searched for.
        Dispatcher.UIThread.RunJobs();
        var settle = window.GetVisualDescendants().OfType<Button>().Single(b => b.Command == bookings.ConfirmSettleCommand);
        Assert.True(settle.IsEffectivelyEnabled);
        // An amount of zero must leave the confirm button disabled, so the button follows the
        // amount and not only whether the form is open.
        bookings.SettleAmount = 0;
        Dispatcher.UIThread.RunJobs();
        Assert.False(settle.IsEffectivelyEnabled);
        // The settle form is dismissed before the cancel form is begun, so the two forms are not
        // left open together.
        await bookings.DismissSettleCommand.Execute();

        await bookings.BeginCancelCommand.Execute(bookings.Bookings.Single(b => b.Id == stay.Id));
        Dispatcher.UIThread.RunJobs();

        // The reason box is found by its localized watermark, so the lookup works whatever the
        // active language.
        var reason = window.GetVisualDescendants().OfType<TextBox>().Single(t => t.Watermark == LanguageLocalizer.Instance["BookingCancelReason"]);
        var confirm = window.GetVisualDescendants().OfType<Button>().Single(b => b.Command == bookings.ConfirmCancelCommand);
        // With no reason typed yet, confirm starts out disabled.
        Assert.False(confirm.IsEffectivelyEnabled);
        // Clicking the box first gives it focus, because `KeyTextInput` types into whatever
        // element has focus.
        Click(window, reason);
        window.KeyTextInput("Empêchement");
        Dispatcher.UIThread.RunJobs();
        Assert.True(confirm.IsEffectivelyEnabled);

        Click(window, confirm);
        // The click starts the cancellation without waiting for it. The loop polls `IsCancelling`
        // for up to 200 × 25 ms, about 5 s, and then ends without failing, leaving the check to
        // the assertion below.
        for (var i = 0; i < 200 && bookings.IsCancelling; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        // A fresh per-call service reads the stay back, so the status asserted is the stored one
        // and not a view model copy.
        Assert.Equal(ListingBookingStatus.Cancelled, (await ApplicationServiceProvider.CreatePerCallService<IListingBookingAppService>().GetAsync(stay.Id)).Status);
        window.Close();
    }
}
