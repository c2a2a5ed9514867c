/*
 * Two sales-module scenarios run against real services after `SignedIn.MasterAsync`. In the first,
 * a sent quote is accepted from the quotes page, and the page must show the localized refusal
 * while the quote and its premise are left as they were. In the second, a price list saved through
 * its editor must become the price source for a premise, through the per-square-metre price of its
 * "Premise" line. Both tests use a local `Loaded` helper to wait for lazy-loaded view models
 * before driving them.
 */
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Tests;
using CytaVex.Crm;
using CytaVex.Enums;
using CytaVex.Modules.Sales.ViewModels;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Sales;

namespace CytaVex.Modules.Sales.Tests;

/// <summary>
/// A quote whose unit cannot be reserved is refused with its text and changes nothing; a price
/// list's premises line prices a premise.
/// </summary>
public class QuoteAcceptanceAndPremisePriceTests
{
    /// <summary>
    /// Every call returns a new per-call service, so each read goes to storage.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// Polls up to 400 times, 25 ms apart (about 10 s), running dispatcher jobs until the view
    /// model reports loaded. It asserts the load before returning the view model, so callers can
    /// chain on it.
    /// </summary>
    private static async Task<T> Loaded<T>(T vm) where T : Apps.MVVM.ViewModels.LazyLoadedViewModelBase
    {
        for (var i = 0; i < 400 && !vm.IsLoaded; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(vm.IsLoaded);
        return vm;
    }

    // Accepting a sent quote on a programme without FGCMPI guarantee: the page shows the refusal's
    // text, the quote stays sent and the unit available with no client
    [AvaloniaFact]
    public async Task A_quote_whose_unit_the_guarantee_blocks_is_refused_and_stays_sent()
    {
        await SignedIn.MasterAsync();
        var tag = Guid.NewGuid().ToString("N")[..6];
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = "Résidence " + tag, Address = "3 rue des Pins", Blocs = [], ProjectDate = DateTime.Today, CurrentProjectStatus = ProjectStatus.InProgress
        });
        // The premise of 60 is available and priced at 9,000,000, and the quote below proposes
        // that same price.
        var premise = await Service<IPremiseAppService>().CreateAsync(new CreatePremiseDto
        {
            Name = "L-" + tag, ProjectId = project.Id, Size = 60, TotalPrice = 9_000_000m, Status = Status.Available
        });
        var client = await Service<CytaVex.Clients.IClientAppService>().CreateAsync(new CytaVex.Clients.Dtos.CreateClientDto
        {
            FirstName = "Nadia", LastName = "Haddad " + tag, Phone = "0551" + tag[..4], Email = "", Address = "", BirthPlace = ""
        });
        var quotes = Service<IQuoteAppService>();
        var draft = await quotes.CreateDraftAsync(new SaveQuoteDto
        {
            ClientId = client.Id, PropertyKind = PropertyKind.Premise, PropertyId = premise.Id, ProposedPrice = 9_000_000m, ValidityDays = 15
        });
        // The quote is marked sent through the concrete `QuoteAppService` type, so it is in the
        // sent state before the page tries to accept it.
        await ((QuoteAppService)quotes).MarkSentAsync(draft.Id);

        var page = await Loaded(ApplicationServiceProvider.CreateInstance<QuotesViewModel>());
        // Searching by the client's tag-unique last name narrows the list. The loop waits up to
        // about 10 s for the quote's row.
        page.SearchText = client.LastName;
        for (var i = 0; i < 400 && page.Quotes.All(q => q.Dto.Id != draft.Id); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        await page.AcceptCommand.Execute(page.Quotes.Single(q => q.Dto.Id == draft.Id));

        // The refusal must surface as the page's localized error text.
        Assert.Equal(LanguageLocalizer.Instance["FgcmpiSaleBlocked"], page.SaveErrorText);
        // The status is read back from storage, so the quote is shown to have stayed sent, not
        // merely left unchanged on screen.
        Assert.Equal(QuoteStatus.Sent, (await Service<IQuoteAppService>().GetAsync(draft.Id)).Status);
        var unit = await Service<IPremiseAppService>().GetPremiseById(premise.Id);
        Assert.Equal(Status.Available, unit.Status);
        // The premise keeps no client, so the refused acceptance reserved nothing.
        Assert.Null(unit.ClientId);
    }

    // For a premise: the editor's "Premise" line is saved for premises and prices one
    [AvaloniaFact]
    public async Task The_premise_line_of_a_price_list_prices_a_premise()
    {
        await SignedIn.MasterAsync();
        var tag = Guid.NewGuid().ToString("N")[..6];
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = "Résidence " + tag, Address = "5 rue des Oliviers", Blocs = [], ProjectDate = DateTime.Today, CurrentProjectStatus = ProjectStatus.InProgress
        });
        var premise = await Service<IPremiseAppService>().CreateAsync(new CreatePremiseDto
        {
            Name = "L-" + tag, ProjectId = project.Id, Size = 50, Status = Status.Available
        });

        // The non-generic `CreateInstance` returns an object, which is cast to the editor type
        // before waiting for it to load.
        var editor = await Loaded((AddEditPriceListViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditPriceListViewModel), new PriceListEditorContext(project.Id))!);
        editor.PhaseName = "Phase 1";
        editor.StartDate = DateTime.Today.AddDays(-1);
        // The line is found by its localized label "Premise", and only its per-square-metre price
        // is set.
        editor.Lines.Single(line => line.Label == LanguageLocalizer.Instance["Premise"]).PricePerSqm = 200_000m;
        await editor.ConfirmCommand.Execute();
        // On failure, the assertion message carries the editor's error text.
        Assert.False(editor.HasError, editor.Error);

        var price = await Service<IPriceListAppService>().ResolvePriceAsync(PropertyKind.Premise, premise.Id);
        Assert.Equal(PriceSource.PriceList, price.Source);
        // 200,000 per square metre × 50 square metres = 10,000,000, which is the price the list
        // must resolve for the premise.
        Assert.Equal(10_000_000m, price.EffectivePrice);
    }
}
